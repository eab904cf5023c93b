/*
 * Turns navigation and overlay changes in the store into per-box display states and keeps a
 * product cache in step with the visible layers. After each message reaches the reducers, Handle
 * compares the selected borehole, the selected box and the layers date with the values it last
 * saw, and starts the resulting work as tasks on the given scheduler. Products to cache go into a
 * queue that CheckQueue drains one item at a time; each product's progress is tracked per box as
 * None, Queued or Cached. Changes only set a flag, and a one-second timer turns that flag into one
 * ShowBoxesMessage. Initialize must supply the store before any notification can be dispatched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.Services.Image;
using Newtonsoft.Json;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

namespace Mitatix.App.Common.Components
{
	public class BoxDisplayMiddleware : IMiddleware<AppState>
	{
		/// <summary>
		/// Shown on a box that has no cached layers, is not busy and has no other error text.
		/// </summary>
		private const string NoLayersErrorMessage = "The data is not available yet.";

		/// <summary>
		/// Every background step in this class, including both timer callbacks, runs as a task
		/// started on this scheduler.
		/// </summary>
		private readonly System.Threading.Tasks.TaskScheduler _taskScheduler;
		private IStore<AppState> _store;
		private readonly System.Lazy<ICacher> _cacher;
		/// <summary>
		/// The last borehole and box ids read from NavigationState; a difference from these is how
		/// Handle detects a change of selection.
		/// </summary>
		private string _selectedBoreholeId;
		private string _selectedBoxId;
		/// <summary>
		/// Boxes of the selected borehole as read while handling a message; Handle checks box ids
		/// against it before scheduling work, while the scheduled tasks work on _boxStates.
		/// </summary>
		private Dictionary<string, BoxState> _boxesInStateThread;

		private System.Windows.Threading.DispatcherTimer _queueMonitorTimer;

		/// <summary>
		/// The OverlayState.LayersChangedDate that was last handled; a different value in the store
		/// makes Handle rebuild the layers.
		/// </summary>
		private DateTime _layersChangedDate = DateTime.MinValue;

		/// <summary>
		/// One pending cache request; it carries the box's display and data state so that
		/// EnsureCachingIsUpToDate can recompute that box once caching succeeds.
		/// </summary>
		private struct BoxCacheItem
		{
			public string BoxId { get; set; }
			public string ProductId { get; set; }
			public BoxProduct Product { get; set; }

			public BoxDisplayState DisplayState { get; set; }
			public BoxState State { get; set; }
		}

		private Queue<BoxCacheItem> _cacheQueue = new Queue<BoxCacheItem>();

		/// <summary>
		/// Queued means waiting in _cacheQueue, Cached means the cacher reported success, and None
		/// means not cached or failed, which lets the product be queued again.
		/// </summary>
		private enum CachedState
		{
			None,
			Queued,
			Cached,
		}

		/// <summary>
		/// Outer key is the box id, inner key is the product unique id.
		/// </summary>
		private Dictionary<string, Dictionary<string, CachedState>> _boxProductCacheState = new Dictionary<string, Dictionary<string, CachedState>>();

		public IDictionary<string, BoxDisplayState> BoxDisplayStates { get; set; } = new Dictionary<string, BoxDisplayState>();

		/// <summary>
		/// Set by NotifyBoxDisplayDataChanged and cleared by ActualNotify, so any number of changes
		/// within one second produce a single ShowBoxesMessage.
		/// </summary>
		private bool _mustNotify;
		private System.Windows.Threading.DispatcherTimer _notifyOfChangeTimer;
		private Dictionary<string, BoxState> _boxStates;
		/// <summary>
		/// Visible layers keyed by product unique id; null until the first UpdateCacheForLayers and
		/// again after ClearCache.
		/// </summary>
		private Dictionary<string, ConfiguredLayer> _configuredLayers;

		/// <summary>
		/// Product ids whose HD image is cached for the selected box; CacheHdLayersForBox skips
		/// these until ClearHdCache empties the set.
		/// </summary>
		private HashSet<string> _hdCaches = new HashSet<string>();

		public BoxDisplayMiddleware(
			System.Threading.Tasks.TaskScheduler taskScheduler,
			Lazy < ICacher > cacher
		)
		{
			_taskScheduler = taskScheduler;
			_cacher = cacher;

			// Each tick starts the work as a task on the scheduler instead of doing it on the
			// dispatcher thread.
			_queueMonitorTimer = new System.Windows.Threading.DispatcherTimer(
				new TimeSpan(0, 0, 1),
				System.Windows.Threading.DispatcherPriority.Input,
				(o, e) => new System.Threading.Tasks.Task(() => CheckQueue()).Start(_taskScheduler),
				System.Windows.Threading.Dispatcher.CurrentDispatcher
			);

			_notifyOfChangeTimer = new System.Windows.Threading.DispatcherTimer(
				new TimeSpan(0, 0, 1),
				System.Windows.Threading.DispatcherPriority.Normal,
				(o, e) => new System.Threading.Tasks.Task(() => ActualNotify()).Start(_taskScheduler),
				System.Windows.Threading.Dispatcher.CurrentDispatcher
			);
		}

		/// <summary>
		/// The store is kept for ActualNotify, which dispatches through it.
		/// </summary>
		public void Initialize(IStore<AppState> store)
		{
			_store = store;
			_queueMonitorTimer.Start();
			_notifyOfChangeTimer.Start();
		}

		/// <summary>
		/// NavigateBackToTrayMaskSelector makes Handle reload the borehole's boxes even when the
		/// borehole id has not changed.
		/// </summary>
		private bool ShouldUpdateCache(IStore<AppState> store, Message message)
		{
			if (message is NavigateBackToTrayMaskSelector)
			{
				return true;
			}

			return false;
		}

		public void Handle(IStore<AppState> store, System.Action<Message> next, Message message)
		{
			// The message goes through the rest of the pipeline first, so store.State below
			// already reflects it.
			next(message);

			var shouldUpdate = ShouldUpdateCache(store, message);

			if (store.State.NavigationState.BoreholeId != _selectedBoreholeId || shouldUpdate)
			{
				//Handle Borehole change
				_selectedBoreholeId = store.State.NavigationState.BoreholeId;

				if (_selectedBoreholeId == null)
				{
					// The cleared cache drops the configured layers, so the next selection must
					// rebuild them.
					_layersChangedDate = DateTime.MinValue;
					new System.Threading.Tasks.Task(() => ClearCache()).Start(_taskScheduler);
				}
				else if (_selectedBoreholeId != null)
				{
					var project = store.State.Projects.ProjectsById[store.State.NavigationState.ProjectId];
					// A borehole missing from the project gives null boxes, which
					// UpdateCacheForBoxes turns into an empty display map.
					var boxes = project.Boreholes.ContainsKey(_selectedBoreholeId)
						? project.Boreholes[_selectedBoreholeId]?.Boxes
						: null;

					_boxesInStateThread = boxes;
					new System.Threading.Tasks.Task(() => UpdateCacheForBoxes(boxes, false)).Start(_taskScheduler);
				}
			}

			if (_selectedBoreholeId == null)
			{
				return;
			}

			// Messages tagged for a different borehole are ignored.
			if (message is IBoreholeSpecific &&
			    (message as IBoreholeSpecific).BoreholeId != _selectedBoreholeId)
			{
				return;
			}

			if (message is FetchBoxesSuccess)
			{
				var boxes = store.State.Projects.ProjectsById[store.State.NavigationState.ProjectId]
					.Boreholes[_selectedBoreholeId]
					.Boxes;

				_boxesInStateThread = boxes;
				new System.Threading.Tasks.Task(() => UpdateCacheForBoxes(boxes, false)).Start(_taskScheduler);
			}

			// Passing true makes EnsureCachingIsUpToDate queue every already cached layer product
			// again with its force flags set; returning skips the box and layer checks for this
			// message.
			if (message is ForceDownloadBoxProductsMessage)
			{
				var boxes = store.State.Projects.ProjectsById[store.State.NavigationState.ProjectId]
					.Boreholes[_selectedBoreholeId]
					.Boxes;

				_boxesInStateThread = boxes;
				new System.Threading.Tasks.Task(() => UpdateCacheForBoxes(boxes, true)).Start(_taskScheduler);
				return;
			}

			// Only a product list that reports DidChange triggers a rebuild.
			if (message is FetchImageProductsSuccess && message.To<FetchImageProductsSuccess>().Products.DidChange)
			{
				var boxes = store.State.Projects.ProjectsById[store.State.NavigationState.ProjectId]
					.Boreholes[_selectedBoreholeId]
					.Boxes;

				_boxesInStateThread = boxes;
				new System.Threading.Tasks.Task(() => UpdateCacheForBoxes(boxes, false)).Start(_taskScheduler);
				return;
			}

			// The HD cache belongs to one box, so any change of selection clears it, and HD layers
			// are cached again only when the new box is among the loaded boxes.
			if (store.State.NavigationState.BoxId != _selectedBoxId)
			{
				_selectedBoxId = store.State.NavigationState.BoxId;

				if (string.IsNullOrWhiteSpace(_selectedBoxId) || _boxesInStateThread == null || !_boxesInStateThread.ContainsKey(_selectedBoxId))
				{
					new System.Threading.Tasks.Task(() => ClearHdCache()).Start(_taskScheduler);
				}
				else
				{
					// Copied so the task uses the id chosen now, even if the field changes before
					// the task runs.
					var selectedBoxId = _selectedBoxId;
					new System.Threading.Tasks.Task(() =>
					{
						ClearHdCache();
						CacheHdLayersForBox(selectedBoxId);
					}).Start(_taskScheduler);
				}
			}

			var boxMessage = message as IBoxSpecific;
			// Box-specific messages are handled only after UpdateCacheForBoxes has set _boxStates
			// at least once.
			if (message is IBoxSpecific && _boxStates != null)
			{
				var boxId = boxMessage.BoxId;

				if (boxId == null)
				{
					return;
				}

				if (_boxesInStateThread.ContainsKey(boxId))
				{
					var boxData = _boxesInStateThread[boxId];
					// An image update goes to UpdateCacheForImage, a finished HD download job goes
					// to CacheHdImage, and any other box message refreshes the box's display state
					// from its data.
					var imageUpdated = message as ImageUpdatedMessage;
					if (imageUpdated != null)
					{
						new System.Threading.Tasks.Task(() => UpdateCacheForImage(imageUpdated)).Start(_taskScheduler);
					}
					else
					{
						var hdJob = ((message as BoxDownloadJobCompleted)?.Job as DownloadHdImage);
						if (hdJob != null)
						{
							new System.Threading.Tasks.Task(
								() => CacheHdImage(boxId, hdJob.Product.UniqueId)
							).Start(_taskScheduler);
						}
						else
						{
							new System.Threading.Tasks.Task(
								() => UpdateCacheForBox(boxData)
							).Start(_taskScheduler);
						}
					}
				}
			}

			// Example: ClearCache resets _layersChangedDate to DateTime.MinValue, so once a
			// borehole is selected again, any real layers date differs and the layers are rebuilt.
			if (store.State.OverlayState.LayersChangedDate != _layersChangedDate ||
			    message.MessageType == "ShowLayerMessage" ||
			    message.MessageType == "HideLayerMessage" ||
			    message.MessageType == "ChangeLayerMessage")
			{
				_layersChangedDate = store.State.OverlayState.LayersChangedDate;
				var layers = store.State.OverlayState.VisibleLayers;

				// A reorder keeps the same layer set, which DidLayersChange would treat as
				// unchanged, so every box and display state is instead stamped with the new date.
				if (message is ReorderLayerMessage)
				{
					new System.Threading.Tasks.Task(
						() => ForceUpdateBoxes(store.State.OverlayState.LayersChangedDate)
					).Start(_taskScheduler);

					return;
				}

				new System.Threading.Tasks.Task(
					() => UpdateCacheForLayers(layers)
				).Start(_taskScheduler);
			}
		}

		private void ForceUpdateBoxes(DateTime dateTime)
		{
			foreach (var kvp in _boxStates)
			{
				kvp.Value.ChangedDate = dateTime;
			}

			foreach (var kvp in BoxDisplayStates)
			{
				kvp.Value.ChangedDate = dateTime;
				kvp.Value.LayersChangedDate = dateTime;
			}
		}

		/// <summary>
		/// While the queue has items the monitor timer is stopped and each pass handles one item
		/// and then schedules the next pass right away; once the queue is empty the timer is
		/// restarted and polling falls back to once a second.
		/// </summary>
		private void CheckQueue()
		{
			if (_cacheQueue.Count == 0)
			{
				if (!_queueMonitorTimer.IsEnabled)
				{
					_queueMonitorTimer.Start();
				}

				return;
			}

			if (_queueMonitorTimer.IsEnabled)
			{
				_queueMonitorTimer.Stop();
			}

			var item = _cacheQueue.Dequeue();

			// On success the product is marked Cached and the box is recomputed so the new layer
			// appears; on failure it goes back to None, so a later EnsureCachingIsUpToDate pass
			// can queue it again if its Modified value is set.
			if (_cacher.Value.CacheItem(item.BoxId, item.ProductId, item.Product))
			{
				Dictionary<string, CachedState> cached;
				if (!_boxProductCacheState.ContainsKey(item.BoxId))
				{
					cached = new Dictionary<string, CachedState>();
					_boxProductCacheState[item.BoxId] = cached;
				}
				else
				{
					cached = _boxProductCacheState[item.BoxId];
				}

				cached[item.ProductId] = CachedState.Cached;
				EnsureCachingIsUpToDate(item.DisplayState, item.State);
				NotifyBoxDisplayDataChanged();
			}
			else if (item.BoxId != null)
			{
				Dictionary<string, CachedState> cached;
				if (!_boxProductCacheState.ContainsKey(item.BoxId))
				{
					cached = new Dictionary<string, CachedState>();
					_boxProductCacheState[item.BoxId] = cached;
				}
				else
				{
					cached = _boxProductCacheState[item.BoxId];
				}

				cached[item.ProductId] = CachedState.None;
			}

			new System.Threading.Tasks.Task(() => CheckQueue()).Start(_taskScheduler);
		}

		private void NotifyBoxDisplayDataChanged()
		{
			_mustNotify = true;
		}

		private void ActualNotify()
		{
			if (_mustNotify)
			{
				// The dispatch passes the BoxDisplayStates map that this class keeps updating.
				_store.Dispatch(new ShowBoxesMessage(BoxDisplayStates));
				_mustNotify = false;
			}
		}

		/// <summary>
		/// Called when no borehole is selected; it drops box data, layers, tracking state, queued
		/// items and both caches, and flags a notification so views receive the empty map.
		/// </summary>
		private void ClearCache()
		{
			_boxStates = null;
			_configuredLayers = null;
			_boxProductCacheState = new Dictionary<string, Dictionary<string, CachedState>>();
			BoxDisplayStates = new Dictionary<string, BoxDisplayState>();
			NotifyBoxDisplayDataChanged();
			_cacheQueue.Clear();
			_cacher.Value.ClearCache();
			ClearHdCache();
		}

		/// <summary>
		/// Builds a new map holding only the boxes in the given set, reusing and updating the
		/// display states that already exist, so boxes no longer in the borehole drop out; null
		/// boxes yield an empty map.
		/// </summary>
		private void UpdateCacheForBoxes(Dictionary<string, BoxState> boxes, bool forced = false)
		{
			_boxStates = boxes;

			var model = new Dictionary<string, BoxDisplayState>();
			if (boxes != null)
			{
				foreach (var keyValuePair in boxes)
				{
					if (BoxDisplayStates.ContainsKey(keyValuePair.Key))
					{
						var d = BoxDisplayStates[keyValuePair.Key];
						UpdateDisplayModel(d, keyValuePair.Value);
						EnsureCachingIsUpToDate(d, keyValuePair.Value, forced);
						model.Add(keyValuePair.Key, d);
					}
					else
					{
						var d = ConvertToDisplayModel(keyValuePair.Value);
						EnsureCachingIsUpToDate(d, keyValuePair.Value, forced);
						model.Add(keyValuePair.Key, d);
					}
				}
			}

			BoxDisplayStates = model;
			NotifyBoxDisplayDataChanged();
		}

		/// <summary>
		/// Boxes that have no display state yet are ignored here; they get one on the next
		/// UpdateCacheForBoxes.
		/// </summary>
		private void UpdateCacheForBox(BoxState box)
		{
			if (BoxDisplayStates.ContainsKey(box._id))
			{
				var d = BoxDisplayStates[box._id];
				UpdateDisplayModel(d, box);
				EnsureCachingIsUpToDate(d, box);
				NotifyBoxDisplayDataChanged();
			}
		}

		private void UpdateCacheForImage(ImageUpdatedMessage imageUpdated)
		{
			var boxId = imageUpdated.BoxId;
			if (!_boxStates.ContainsKey(boxId))
			{
				return;
			}

			if (!BoxDisplayStates.ContainsKey(boxId))
			{
				return;
			}

			if (!_boxProductCacheState.ContainsKey(boxId))
			{
				return;
			}

			var boxState = _boxStates[boxId];
			var displayState = BoxDisplayStates[boxId];
			var cachedState = _boxProductCacheState[boxId];

			if (!boxState.BoxProducts.ContainsKey(imageUpdated.UniqueId))
			{
				return;
			}

			var product = boxState.BoxProducts[imageUpdated.UniqueId];
			bool updated = false;

			// High quality images are cached as HD only for the selected box and only for products
			// that have HD.
			if (imageUpdated.Quality == ImageQuality.High)
			{
				if (_selectedBoxId != imageUpdated.BoxId)
				{
					return;
				}

				if (!product.HasHd)
				{
					return;
				}

				updated = CacheHdImage(boxId, imageUpdated.UniqueId, product, displayState);
			}
			else if (cachedState.ContainsKey(imageUpdated.UniqueId) &&
			         cachedState[imageUpdated.UniqueId] != CachedState.Queued)
			{
				if (_cacher.Value.CacheItem(boxId, imageUpdated.UniqueId, product))
				{
					updated = true;
					cachedState[imageUpdated.UniqueId] = CachedState.Cached;
				}
			}

			if (updated)
			{
				// Dates are changed only when the product is a visible layer, so views reload only
				// images they show.
				if (_configuredLayers.ContainsKey(imageUpdated.UniqueId))
				{
					displayState.ChangedDate = DateTime.Now;
					displayState.LayersChangedDate = DateTime.Now;
				}

				NotifyBoxDisplayDataChanged();
			}
		}

		/// <summary>
		/// Only the first layer for each product id is kept; afterwards every box is checked
		/// against the new layer set and the selected box's HD layers are cached.
		/// </summary>
		private void UpdateCacheForLayers(IEnumerable<ConfiguredLayer> configuredLayers)
		{
			_configuredLayers = new Dictionary<string, ConfiguredLayer>();
			foreach (var configuredLayer in configuredLayers)
			{
				if (!_configuredLayers.ContainsKey(configuredLayer.Product.UniqueId))
				{
					_configuredLayers.Add(configuredLayer.Product.UniqueId, configuredLayer);
				}
			}

			UpdateCacheForBoxes(_boxStates, false);
			if (_selectedBoxId != null)
			{
				CacheHdLayersForBox(_selectedBoxId);
			}
		}

		private BoxDisplayState ConvertToDisplayModel(BoxState boxState)
		{
			return new BoxDisplayState
			{
				BoxDataChangedDate = boxState.ChangedDate,
				XmlNote = boxState.XmlNote,
				Dimensions = boxState.Dimensions,
				ImageDownloadErrorMessage = boxState.ImageDownloadErrorMessage,
				IsLoading = boxState.IsLoading,
				Rotation = boxState.Rotation,
				SegmentsState = boxState.SegmentsState.Select(x => (ISegment)x).ToList(),
				ChangedDate = DateTime.Now
			};
		}

		/// <summary>
		/// Skipped when the box data's ChangedDate equals the one copied last time, so an unchanged
		/// box keeps its ChangedDate and does not look changed.
		/// </summary>
		private void UpdateDisplayModel(BoxDisplayState model, BoxState data)
		{
			if (model.BoxDataChangedDate == data.ChangedDate)
			{
				return;
			}

			model.XmlNote = data.XmlNote;
			model.Dimensions = data.Dimensions;
			model.Rotation = data.Rotation;
			model.BoxDataChangedDate = data.ChangedDate;
			model.IsLoading = data.IsLoading;
			model.SegmentsState = data.SegmentsState.Select(x => (ISegment)x).ToList();
			model.ImageDownloadErrorMessage = data.ImageDownloadErrorMessage;
			model.ChangedDate = DateTime.Now;
		}

		/// <summary>
		/// For each visible layer, a Cached product joins the box's layer list and is queued again
		/// when forced, a Queued product marks the box busy, and any other product is queued if the
		/// box has it with a Modified value. IsBusy, Layers, HasImages and the error text are then
		/// updated, and ChangedDate changes only when one of them differed.
		/// </summary>
		private void EnsureCachingIsUpToDate(BoxDisplayState model, BoxState data, bool force = false)
		{
			var id = data._id;
			// IsLoading from the box data seeds busy; queued products can only add to it.
			var isBusy = model.IsLoading;
			bool changed = false;

			Dictionary<string, CachedState> cachedState;
			if (!_boxProductCacheState.ContainsKey(id))
			{
				cachedState = new Dictionary<string, CachedState>();
				_boxProductCacheState[id] = cachedState;
			}
			else
			{
				cachedState = _boxProductCacheState[id];
			}

			var layerIds = new Dictionary<string, CachedBoxLayer>();

			if (_configuredLayers != null)
			{
				foreach (var configuredLayer in _configuredLayers)
				{
					if (cachedState.ContainsKey(configuredLayer.Key))
					{
						var state = cachedState[configuredLayer.Key];

						if (state == CachedState.Cached)
						{
							layerIds.Add(configuredLayer.Key,
								new CachedBoxLayer(configuredLayer.Value, id, configuredLayer.Key));

							if (force)
							{
								isBusy = true;
								var outProduct = data.BoxProducts[configuredLayer.Key];
								outProduct.ForceUpdateHD = true;
								outProduct.ForceUpdate = true;
								outProduct.ForceUpdateT = true;

								_cacheQueue.Enqueue(new BoxCacheItem()
								{
									BoxId = id,
									ProductId = configuredLayer.Key,
									Product = outProduct,
									DisplayState = model,
									State = data
								});

								cachedState[configuredLayer.Key] = CachedState.Queued;
							}

							continue;
						}

						if (state == CachedState.Queued)
						{
							isBusy = true;
							continue;
						}
					}

					// A layer stored under a key other than its product's UniqueId is not queued.
					if (configuredLayer.Key != configuredLayer.Value.Product.UniqueId)
					{
						continue;
					}

					if (!data.BoxProducts.ContainsKey(configuredLayer.Key))
					{
						continue;
					}

					var product = data.BoxProducts[configuredLayer.Key];
					// Products without a Modified value are never queued, so they never become
					// layers of the box.
					bool shouldForce = product.Modified != null;
					if (shouldForce)
					{
						isBusy = true;
						_cacheQueue.Enqueue(new BoxCacheItem()
						{
							BoxId = id,
							ProductId = configuredLayer.Key,
							Product = data.BoxProducts[configuredLayer.Key],
							DisplayState = model,
							State = data
						});
						cachedState[configuredLayer.Key] = CachedState.Queued;
					}
				}
			}

			if (isBusy != model.IsBusy)
			{
				changed = true;
				model.IsBusy = isBusy;
			}

			if (DidLayersChange(model, layerIds))
			{
				// Ordered by the configured layer Order.
				model.Layers = layerIds.Values.OrderBy(x => x.ForConfiguredLayer.Order).ToList();
				model.LayersChangedDate = DateTime.Now;
				changed = true;
			}

			var hasLayers = layerIds.Count > 0;
			if (model.HasImages != hasLayers)
			{
				changed = true;
				model.HasImages = hasLayers;
			}

			// Example: a box with no cached layers, nothing queued and no error gets
			// NoLayersErrorMessage; once a layer is cached, that text is cleared.
			if (model.HasImages && !string.IsNullOrWhiteSpace(model.ImageDownloadErrorMessage))
			{
				changed = true;
				model.ImageDownloadErrorMessage = null;
			}
			else if (!model.HasImages && !model.IsBusy && string.IsNullOrWhiteSpace(model.ImageDownloadErrorMessage))
			{
				changed = true;
				model.ImageDownloadErrorMessage = NoLayersErrorMessage;
			}

			if (changed)
			{
				model.ChangedDate = DateTime.Now;
			}
		}

		/// <summary>
		/// Compares counts and product ids only, so the same set in a different order counts as
		/// unchanged.
		/// </summary>
		private bool DidLayersChange(BoxDisplayState model, Dictionary<string, CachedBoxLayer> newLayerList)
		{
			if (model.Layers == null)
			{
				return true;
			}

			var list = model.Layers.ToList();
			if (list.Count != newLayerList.Count)
			{
				return true;
			}

			foreach (var cachedBoxLayer in list)
			{
				if (!newLayerList.ContainsKey(cachedBoxLayer.ProductId))
				{
					return true;
				}
			}

			return false;
		}

		private void ClearHdCache()
		{
			_hdCaches.Clear();
			_cacher.Value.ClearHdCache();
		}

		/// <summary>
		/// Runs only for the selected box, a visible layer product and a box that has both data and
		/// a display state; products without HD are skipped.
		/// </summary>
		private void CacheHdImage(string boxId, string uniqueId)
		{
			if (_selectedBoxId != boxId)
			{
				return;
			}

			if (!_configuredLayers.ContainsKey(uniqueId))
			{
				return;
			}

			if (!_boxStates.ContainsKey(boxId))
			{
				return;
			}

			if (!BoxDisplayStates.ContainsKey(boxId))
			{
				return;
			}

			var boxState = _boxStates[boxId];
			var displayState = BoxDisplayStates[boxId];

			if (boxState.BoxProducts.TryGetValue(uniqueId, out var product))
			{
				if (product.HasHd)
				{
					CacheHdImage(boxId, uniqueId, product, displayState);
				}
			}
		}

		/// <summary>
		/// Returns true only when the box is still selected and the cacher reports success; the
		/// product is then recorded in _hdCaches and the dates change so views reload.
		/// </summary>
		private bool CacheHdImage(string boxId, string productId, BoxProduct product, BoxDisplayState displayState)
		{
			if (_selectedBoxId == null || _selectedBoxId != boxId)
			{
				return false;
			}

			if (_cacher.Value.CacheHdItem(boxId, productId, product))
			{
				_hdCaches.Add(productId);
				displayState.ChangedDate = DateTime.Now;
				displayState.LayersChangedDate = DateTime.Now;
				NotifyBoxDisplayDataChanged();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Caches HD images for the visible layer products of the selected box that have HD,
		/// skipping those already recorded in _hdCaches.
		/// </summary>
		private void CacheHdLayersForBox(string boxId)
		{
			if (_selectedBoxId != boxId)
			{
				return;
			}

			if (!_boxStates.ContainsKey(boxId))
			{
				return;
			}

			if (!BoxDisplayStates.ContainsKey(boxId))
			{
				return;
			}

			var boxState = _boxStates[boxId];
			var displayState = BoxDisplayStates[boxId];

			if (_configuredLayers == null)
			{
				return;
			}

			foreach (var configuredLayer in _configuredLayers)
			{
				if (_hdCaches.Contains(configuredLayer.Key))
				{
					continue;
				}

				if (boxState.BoxProducts.TryGetValue(configuredLayer.Key, out var product))
				{
					if (product.HasHd)
					{
						CacheHdImage(boxId, configuredLayer.Key, product, displayState);
					}
				}
			}
		}
	}
}
