/*
 * Builds and shows mineral legends for each mineral-legend layer of the borehole currently
 * selected in the app store, and marks the legend entry whose colour matches what lies under the
 * tray cursor. Update copies the borehole's legends into a shared list and refills every layer's
 * display model from it. Cursor and export messages then read that list and those display models.
 * The cursor subscription is made in OnResume and dropped in OnPause, while the export
 * subscription is made once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.ViewModels
{
	public class MineralLegendViewModel : MvxComponent<AppState>
	{
		private readonly IMvxMessenger _messenger;
		private MvxSubscriptionToken _token;
		private IPrintView _printView;
		private MvxSubscriptionToken _exportLayerSubscriptionToken;
		private readonly ObservableCollection<LayerLegendDisplayModel> _layerLegends = new ObservableCollection<LayerLegendDisplayModel>();
		private readonly List<MineralLegend> _mineralLegends = new List<MineralLegend>();

		public MineralLegendViewModel(IStore<AppState> store, IMvxMessenger messenger, IPrintView printView) : base(store)
		{
			_messenger = messenger;

			Loader = new LoaderViewModel(null){CanRetry = false};
			// The token is kept in a field so the subscription stays held for the view model's
			// lifetime, and the handler runs on the main thread.
			_exportLayerSubscriptionToken = messenger.SubscribeOnMainThread<LayerExported>(OnExportLayer);
			_printView = printView;
		}

		public override void OnPause()
		{
			base.OnPause();
			// No Unsubscribe call is made here: the token is simply released, and OnResume creates
			// a new one.
			_token = null;
		}

		public override void OnResume()
		{
			base.OnResume();
			_token = _messenger.Subscribe<TrayViewCursorCoordinate>(OnLocationMessage);
		}

		protected override void Update(AppState state)
		{
            var borehole = AppStateSelectors.GetBoreholeState(state, state.NavigationState.ProjectId, state.NavigationState.BoreholeId);
		    if (borehole == null) return;


		    // The rebuild is skipped only when the "MineralLegends" timestamp is reported
		    // unchanged and legends are already held, so an empty list is always rebuilt.
		    if (!DidChange(borehole.MineralLegendsLastUpdated, "MineralLegends") && _mineralLegends.Any())
		        return;

			_mineralLegends.Clear();

		    // While the borehole has no data, the list stays cleared and the display models keep
		    // their previous minerals, because the return comes before they are refilled.
		    if (!borehole.HasData)
		    {
		        Loader.IsLoading = true;
		        return;
		    }

		    Loader.IsLoading = false;
		    Loader.ErrorMessage = null;


		    foreach (var mineralLegend in borehole.MineralLegends)
			{
				// Entries whose title reads "null" in any letter case are left out, and Contains
				// relies on MineralLegend's own equality to drop repeats.
				if (mineralLegend.MineralLegendItem.Title.ToLower() == "null")continue;
				if (!_mineralLegends.Contains(mineralLegend))
					_mineralLegends.Add(mineralLegend);
			}

			// Layers added before this data arrived are refilled here, so they pick up the new
			// legends.
			foreach (var displayModel in _layerLegends)
			{
				AddLegendsToDisplayModel(displayModel);
			}

			if (!_mineralLegends.Any())
			{
				Loader.ErrorMessage = "Could not find mineral information";
			}
		}

		private void OnLocationMessage(TrayViewCursorCoordinate locationMessage)
		{
			foreach (var colourInfo in locationMessage.Info.DataPoints)
			{
				// Each data point is matched only against legends with the same sensor and product
				// id, and only the returned item is marked selected.
				var minLegend = FindMatchingMinerals(colourInfo.Colour, _mineralLegends, colourInfo.Layer.Product.Sensor, colourInfo.Layer.Product.ProductId);
				if (minLegend != null)
				{
					minLegend.IsSelected = true;
				}
			}

			// Clearing and re-adding the same items raises collection change events, so views
			// bound to LayerLegends re-read every item and show the new selection.
			var temp = new List<LayerLegendDisplayModel>(_layerLegends);
			_layerLegends.Clear();
			foreach (var displayModel in temp)
			{
				_layerLegends.Add(displayModel);
			}
		}

		private void OnExportLayer(LayerExported layerToBeExported)
		{
			// For example, borehole "BH1" and subsection "Upper" give "BH1_Upper_Legend".
			var filename = layerToBeExported.Borehole.Name + "_" + layerToBeExported.ConfiguredLayer.SubSectionName + "_Legend";

		    var mineralsToExport = new List<IMineralColour>();

		    foreach (var layer in LayerLegends)
		    {
		        if (layer.Layer != layerToBeExported.ConfiguredLayer) continue;

		        mineralsToExport.AddRange(layer.Minerals.Select(x => x.MineralLegendItem));
		    }

		    // Nothing is exported when the layer has no legend entries.
		    if (mineralsToExport.Count > 0)
                _printView.ExportMineralLegend(mineralsToExport, layerToBeExported.DestinationPath, filename);
		}

		/// <summary>
		/// Among legends with the given product id and sensor, this returns the item whose RGB
		/// matches exactly, or else the one ClosestColour keeps. Every other candidate gets
		/// IsSelected set to false, and the returned item is left unchanged. A null colour
		/// deselects every candidate and returns null. A black or grey colour does the same unless
		/// some item matches it exactly.
		/// </summary>
		private static MineralLegendItem FindMatchingMinerals(IHaveColour sourceColour,
			IEnumerable<MineralLegend> mineralLegendList,
			Sensor sensor,
			string productId)
		{
			MineralLegendItem closestMineralLegend = null;
			var foundExactMatch = false;

			foreach (var mineral in mineralLegendList)
			{
				if (productId != mineral.ProductId || mineral.SensorId != sensor) continue;

                if (sourceColour == null || foundExactMatch) {
					mineral.MineralLegendItem.IsSelected = false;
					continue;
				}

				// For example, a source of (120,45,200) and an item of (120,45,200) end the
				// search, and all later candidates are only deselected.
				if (sourceColour.R == mineral.MineralLegendItem.R && sourceColour.G == mineral.MineralLegendItem.G && sourceColour.B == mineral.MineralLegendItem.B)
				{
					foundExactMatch = true;
					
                    if (closestMineralLegend != null)
                        closestMineralLegend.IsSelected = false;
                    closestMineralLegend = mineral.MineralLegendItem;
					continue;
				}

				if (sourceColour.IsBlack() || sourceColour.IsGrey())
				{
					mineral.MineralLegendItem.IsSelected = false;
					continue;
				}

				// ClosestColour receives the current best, which is null on the first comparison,
				// together with the new candidate, and whichever one it returns becomes the new
				// best.
				var closestColour = sourceColour.ClosestColour(closestMineralLegend, mineral.MineralLegendItem);
				if (closestColour != closestMineralLegend)
				{
				    if (closestMineralLegend != null)
						closestMineralLegend.IsSelected = false;
					closestMineralLegend = closestColour;
				}
				if (mineral.MineralLegendItem != closestMineralLegend)
				{
					mineral.MineralLegendItem.IsSelected = false;
				}
			}

			return closestMineralLegend;
		}

		public string Title => "Mineral Legend";
		public LoaderViewModel Loader { get; }

		public ObservableCollection<LayerLegendDisplayModel> LayerLegends => _layerLegends;

		/// <summary>
		/// Only layers of type MineralLegend get a legend, and the display model is filled before
		/// it is added, so views never see it empty.
		/// </summary>
		public void AddLegendForLayer(ConfiguredLayer layer)
		{
			if (layer.Type != ProductType.MineralLegend)
				return;
			var newLayer = new LayerLegendDisplayModel
			{
				Layer = layer
			};

			AddLegendsToDisplayModel(newLayer);
			_layerLegends.Add(newLayer);
		}

		private void AddLegendsToDisplayModel(LayerLegendDisplayModel displayModel)
		{
			displayModel.Minerals.Clear();

			foreach (var mineralLegend in _mineralLegends)
			{
				// An entry is kept only when its SensorTitle equals the layer's SensorName and its
				// product ids match, and only the first entry for each title is kept. For example,
				// two "Kaolinite" entries for the same layer yield one row.
				if (mineralLegend.SensorTitle != displayModel.Layer.SensorName || 
					mineralLegend.ProductId != displayModel.Layer.Product.ProductId || 
					displayModel.Minerals.Where(x=>x.MineralLegendItem.Title == mineralLegend.MineralLegendItem.Title).ToList().Any())continue;

				displayModel.Minerals.Add(mineralLegend);
			}

		}

		public void RemoveLegendForLayer(ConfiguredLayer layer)
		{
			LayerLegendDisplayModel displayModel = null;
			// Layers are matched by Product.UniqueId, and if several match, only the last one
			// found is removed.
			foreach (var item in _layerLegends)
			{
				if (item.Layer.Product.UniqueId.Equals(layer.Product.UniqueId))
					displayModel = item;
			}

			if (displayModel != null)
			{
				_layerLegends.Remove(displayModel);
			}
		}
	}

	/// <summary>
	/// Pairs a configured layer with the mineral legends shown for it. Setting Layer also raises a
	/// change for Title, because Title is read from Layer, so Layer must be set before Title is
	/// read.
	/// </summary>
	public class LayerLegendDisplayModel : MvxNotifyPropertyChanged
	{
		private ConfiguredLayer _layer;
		private ObservableCollection<MineralLegend> _minerals = new ObservableCollection<MineralLegend>();

		public ObservableCollection<MineralLegend> Minerals => _minerals;

		public ConfiguredLayer Layer
		{
			get => _layer;
			set
			{
				if (Equals(_layer, value)) return;
				_layer = value;
				RaisePropertyChanged(nameof(Title));
				RaisePropertyChanged(nameof(Layer));
			}
		}

		public string Title => Layer.FullTitle;
	}
}
