/*
 * Dialog view model that lets the user pick a mineral spectrum from a global library and previews
 * it on a spectral graph. Init must set the sensor before Start, because Start loads only the
 * libraries whose sensor is compatible with it and then selects the first one, which in turn loads
 * that library's minerals. Choosing a mineral replaces a single preview series in ForSpectralGraph
 * and rescales the graph's Y range, so ForSpectralGraph must be set first. While the dialog is
 * open, existing series cannot be removed. Done and Cancel both restore removability, and Done
 * also publishes the chosen mineral.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.MvxMessages;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using System;

namespace Mitatix.App.Common.ViewModels
{
	public class SelectFromLibraryViewModel : MvxViewModel
	{
		private readonly IMvxMessenger _messenger;
		private readonly IGlobalLibraryReadModel _spectralLibraryReadModel;
		private Sensor _currentSensor;
		private GlobalLibrary _selectedLibrary;
		private IEnumerable<MineralSpectra> _minerals;
		private string _searchText;
		private MineralSpectra _selectedMineral;
		private SpectralGraphPreviewViewModel _forSpectralGraph;
		private HyperspectralSeries _currentlyViewing;

		public SpectralGraphPreviewViewModel ForSpectralGraph
		{
			get => _forSpectralGraph;
			set
			{
				_forSpectralGraph = value;
				if (_forSpectralGraph == null) return;
				// Only series already present when the graph is assigned are locked here.
				foreach (var hyperspectralSeries in _forSpectralGraph.AllSpectralSeries)
				{
					hyperspectralSeries.CanRemove = false;
				}
			}
		}

		public SelectFromLibraryViewModel(IMvxMessenger messenger, IGlobalLibraryReadModel spectralLibraryReadModel)
		{
			_messenger = messenger;
			_spectralLibraryReadModel = spectralLibraryReadModel;
			Loader = new LoaderViewModel(null);
			GlobalLibraries = new ObservableCollection<GlobalLibrary>();
		}

		public void Init(Sensor sensor)
		{
			_currentSensor = sensor;
		}

		public override void Start()
		{
			Loader.Load(LoadLibraries);
		}

		private async Task LoadLibraries()
		{
			var result = await _spectralLibraryReadModel.GetGlobalLibraries();
			foreach (var globalLibrary in result)
			{
				if (SensorsOverlap(globalLibrary.Sensor, _currentSensor))
					GlobalLibraries.Add(globalLibrary);
			}
			// Setting the property, rather than the field, starts the mineral load for the first
			// library.
			SelectedLibrary = GlobalLibraries.FirstOrDefault();
		}

		/// <summary>
		/// The first argument is the library's sensor and the second is the current one, and only
		/// the Hyperspectral and LongwaveInfrared pair works both ways. For example, a
		/// Hyperspectral library with a Pxs sensor gives true, but a Pxs library with a
		/// Hyperspectral sensor gives false.
		/// </summary>
		private bool SensorsOverlap(Sensor firstSensor, Sensor secondSensor)
		{
			if(firstSensor == secondSensor) return true;
			if(firstSensor == Sensor.LongwaveInfrared && secondSensor == Sensor.Hyperspectral) return true;
			if(firstSensor == Sensor.Hyperspectral && secondSensor == Sensor.LongwaveInfrared) return true;
			if(firstSensor == Sensor.Hyperspectral && secondSensor == Sensor.Pxs) return true;
			if(firstSensor == Sensor.Hyperspectral && secondSensor == Sensor.Sxs) return true;
			if(firstSensor == Sensor.LongwaveInfrared && secondSensor == Sensor.Pxs) return true;
			return firstSensor == Sensor.LongwaveInfrared && secondSensor == Sensor.Sxs;
		}

		public LoaderViewModel Loader { get; set; }
		public ObservableCollection<GlobalLibrary> GlobalLibraries { get; set; }

		public GlobalLibrary SelectedLibrary
		{
			get => _selectedLibrary;
			set
			{
				_selectedLibrary = value;
				RaisePropertyChanged(() => SelectedLibrary);
				if (value != null)
				{
					Loader.Load(GetMinerals);
				}
			}
		}


		public MineralSpectra SelectedMineral
		{
			get => _selectedMineral;
			set
			{
				// The old preview is removed before the new one is added, so at most one is shown,
				// and a null selection just removes it.
				RemoveLibrary();
				_selectedMineral = value;
				AddLibrary(value);
				UpdateMaxAndMinYValues();
				_forSpectralGraph.RaiseAllPropertiesChanged();
				RaisePropertyChanged(() => SelectedMineral);

			}
		}

		private void RemoveLibrary()
		{
			_forSpectralGraph.AllSpectralSeries.Remove(_currentlyViewing);
			_currentlyViewing = null;
		}

		private void AddLibrary(MineralSpectra selectedMineral)
		{
			if (selectedMineral == null) return;
			// The preview takes its hull setting and wavelength range from the graph so it lines
			// up with the other series, and it is drawn in black.
			_currentlyViewing = new HyperspectralSeries(selectedMineral, selectedMineral.Title, _currentSensor) { Normalize = true };
			_currentlyViewing.ApplyHull = ForSpectralGraph.ApplyHull;
			_currentlyViewing.LimitRange(ForSpectralGraph.MinWaveLength, ForSpectralGraph.MaxWaveLength);
			_currentlyViewing.SetColor(0,0,0);
			ForSpectralGraph.AllSpectralSeries.Add(_currentlyViewing);
		}

		public string SearchText
		{
			get => _searchText;
			set
			{
				_searchText = value;
				// The text is stored lowercase so it compares with lowercased titles, and Minerals
				// is raised because filtering happens in its getter.
				_searchText = _searchText?.ToLowerInvariant();
				RaisePropertyChanged(() => Minerals);
			}
		}

		private async Task GetMinerals()
		{
			if (SelectedLibrary != null)
			{
				// Clearing Minerals first empties the bound list while the new library loads.
				Minerals = null;
				Minerals = await _spectralLibraryReadModel.GetMineralsFor(_selectedLibrary);
			}
		}

		public IEnumerable<MineralSpectra> Minerals
		{
			get
			{
				// Empty or whitespace search text shows every mineral. For example, "Kaol" is
				// stored as "kaol" and matches "Kaolinite".
				if (!string.IsNullOrWhiteSpace(_searchText))
				{
					return _minerals?.Where(x => x.Title.ToLowerInvariant().Contains(_searchText));
				}
				return _minerals;
			}
			set
			{
				_minerals = value;
				RaisePropertyChanged(() => Minerals);
			}
		}

		public ICommand DoneCommand => new MvxCommand(Done);

		private void Done()
		{
			// Without a selection, Done does nothing and the dialog stays open.
			if (_selectedMineral == null) return;
			if (_forSpectralGraph != null)
			{
				foreach (var hyperspectralSeries in _forSpectralGraph.AllSpectralSeries)
				{
					hyperspectralSeries.CanRemove = hyperspectralSeries.RemoveCommand != null;
				}
			}

			var message = new LibraryMineralSelectedMessage(this, _selectedMineral);
			_messenger.Publish(message);
			Close(this);
		}

		public ICommand CancelCommand => new MvxCommand(Cancelled);

		private void Cancelled()
		{
			if (_forSpectralGraph != null)
			{
				foreach (var hyperspectralSeries in _forSpectralGraph.AllSpectralSeries)
				{
					hyperspectralSeries.CanRemove = hyperspectralSeries.RemoveCommand != null;
				}
				// Only Cancel removes the preview series, so Done leaves it on the graph.
				RemoveLibrary();
			}
			Close(this);
		}

		/// <summary>
		/// Takes the minimum and maximum reflectance of every series within the visible wavelength
		/// window and pads each side by 5% of the span. For example, 0.2 to 0.6 gives a pad of 0.02
		/// and bounds of 0.18 to 0.62. If no series has points in the window, double.MaxValue and
		/// double.MinValue are assigned unchanged.
		/// </summary>
		private void UpdateMaxAndMinYValues()
		{
			var series = _forSpectralGraph.AllSpectralSeries.ToList();
			if (series.Count <= 0) return;

			double minY = double.MaxValue;
			double maxY = double.MinValue;
			foreach (var spectralSeries in series)
			{
				var startIndex = spectralSeries.HyperspectralData.IndexBeforeWaveLength(_forSpectralGraph.VisibleStartX);
				var totalNumberOfPoints = spectralSeries.HyperspectralData.Reflectance.Count();
				// A series whose data ends before the window starts adds nothing to the bounds.
				if (totalNumberOfPoints <= startIndex) continue;

				var numberOfPoints = spectralSeries.HyperspectralData.IndexAfterWaveLength(_forSpectralGraph.VisibleEndX) - startIndex;
				if (numberOfPoints <= 0) continue;

				var blockMinY = minY;
				var blockMaxY = maxY;
				if (totalNumberOfPoints > 0)
				{
					blockMinY = spectralSeries.HyperspectralData.Reflectance.Skip(startIndex).Take(numberOfPoints).Min();
					blockMaxY = spectralSeries.HyperspectralData.Reflectance.Skip(startIndex).Take(numberOfPoints).Max();
				}

				minY = Math.Min(minY, blockMinY);
				maxY = Math.Max(maxY, blockMaxY);
			}
			
            var yRange = maxY >= minY ? ((maxY - minY) * 0.05) : 0;
            _forSpectralGraph.MinValue = minY - yRange;
            _forSpectralGraph.MaxValue = maxY + yRange;
		}
	}
}
