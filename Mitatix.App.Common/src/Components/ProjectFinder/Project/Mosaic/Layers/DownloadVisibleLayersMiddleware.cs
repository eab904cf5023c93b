/*
 * Queues image download jobs for boxes whose product files are missing, tracks them per box and
 * per borehole, and reports download progress back to the store. Each message is first passed down
 * the chain, and the rest of the method then reacts to the layer, masking, selection and
 * job-completion messages it knows. _jobsInProgress holds a BoxJobsInProgress per box id,
 * _boreholeDownloadProgress holds per-layer counts per borehole, and _visibleBoxes records which
 * boxes get visible rather than active priority. Jobs raise BoxDownloadJobCompleted through their
 * JobsDone handler, and that message re-enters Handle to update the counts. Batches of queueing or
 * priority changes are wrapped in ShouldReprioritize false/true so the flag is only off for the
 * span of the batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.JobManager;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.Masking.MaskingLayers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers
{
    /// <summary>
    /// Middleware that holds mutable tracking state across messages, so one instance must see every
    /// message for its job counts to stay consistent.
    /// </summary>
    public class DownloadVisibleLayersMiddleware : IMiddleware<AppState>
    {
        private readonly IJobManager _jobManager;
        private readonly IImageProductDownloader _fileProvider;

        /// <summary>
        /// Keyed by box _id; a box stays here only while its tracker still reports jobs in
        /// progress, and each branch removes or re-stores it after changing it.
        /// </summary>
        private readonly Dictionary<string, BoxJobsInProgress> _jobsInProgress = new Dictionary<string, BoxJobsInProgress>();
        /// <summary>
        /// Keyed by borehole id; a holder is created lazily by GetDownloadHolder and removed
        /// whenever it reports no jobs, so an absent key means no pending downloads for that
        /// borehole.
        /// </summary>
        private readonly Dictionary<string, LayerDownloadProgressHolder> _boreholeDownloadProgress =
            new Dictionary<string, LayerDownloadProgressHolder>();

        /// <summary>
        /// Box ids currently shown; new trackers for these boxes start at visible priority, and the
        /// list is replaced wholesale by the selection and visibility messages.
        /// </summary>
        private List<string> _visibleBoxes = new List<string>();

        /// <summary>
        /// The file provider is not used directly here; it is handed to every download job created
        /// below.
        /// </summary>
        public DownloadVisibleLayersMiddleware(IJobManager jobManager, IImageProductDownloader fileProvider)
        {
            _jobManager = jobManager;
            _fileProvider = fileProvider;
        }

        /// <summary>
        /// Nothing to set up; all state lives in the fields and is filled as messages arrive.
        /// </summary>
        public void Initialize(IStore<AppState> store)
        {

        }

        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            // Passing the message on first means every store.State read below happens after the
            // rest of the chain has handled this message.
            next(message);

            switch (message.MessageType)
            {
                case "RetryImageDownloadMessage":
                {
                    // Retries only the given box, using the borehole and project from the
                    // navigation state rather than from the message.
                    var msg = message.To<RetryImageDownloadMessage>();
                    var boreholeId = store.State.NavigationState.BoreholeId;
                    var projectId = store.State.NavigationState.ProjectId;
                    var boreholeState = store.State.GetBoreholeState(boreholeId);

                    // Unknown borehole or a box id not in it ends handling without queuing
                    // anything or dispatching progress.
                    if (boreholeState == null || !boreholeState.Boxes.ContainsKey(msg.BoxId))
                        return;

                    var boxState = boreholeState.Boxes[msg.BoxId];
                    // Reuses the box's existing tracker if there is one; a fresh tracker is only
                    // stored if it ends up holding jobs.
                    var boxJobs = _jobsInProgress.ContainsKey(msg.BoxId) ? _jobsInProgress[msg.BoxId] : new BoxJobsInProgress();

                    // The Hd flag chooses between queuing the HD download and the normal download
                    // for the product.
                    if (msg.Hd)
                        AddHdJobForMissingFiles(store, projectId, boreholeId, msg.Product, boxState, boxJobs);
                    else
                        AddJobsForMissingFiles(store, projectId, boreholeId, msg.Product, boxState, boxJobs);


                    // Keeps _jobsInProgress limited to boxes that actually have jobs, so an empty
                    // fresh tracker is simply dropped.
                    if (boxJobs.HasJobsInProgress)
                        _jobsInProgress[msg.BoxId] = boxJobs;
                    else
                        _jobsInProgress.Remove(msg.BoxId);

                    // GetDownloadHolder creates an empty holder if none exists, which the else
                    // branch then removes again after reporting that all downloads are done.
                    var holder = GetDownloadHolder(boreholeId);
                    if (holder.HasJobs)
                    {
                        var layerId = msg.Product.UniqueId;
                        var layerDownloadsCount = holder.LayerDownloadCount(layerId);
                        store.Dispatch(new LayerDownloadsProgressChangeMessage(boreholeId, layerId, layerDownloadsCount));
                    }
                    else
                    {
                        store.Dispatch(new AllLayerDownloadsDoneMessage(boreholeId));
                        _boreholeDownloadProgress.Remove(boreholeId);
                    }
                    break;
                }
                case "AddBoxMaskingLayersMessage":
                {
                    // The message is read as BoxMaskingLayersConfiguredMessage, whose borehole and
                    // project ids are used instead of the navigation state.
                    var msg = message.To<BoxMaskingLayersConfiguredMessage>();
                    var boreholeId = msg.BoreholeId;
                    var projectId = msg.ProjectId;
                    var boreholeState = store.State.GetBoreholeState(boreholeId);
                    if (boreholeState == null)
                        return;

                    // A missing visible-layer list ends handling before ShouldReprioritize is
                    // touched, so the flag is never left off by this return.
                    var layers = store.State.GetLayerConfigForBorehole(boreholeId).VisibleLayers?.ToList();

                    if (layers == null)
                        return;

                    // Switched off while many boxes are updated in one pass and switched back on
                    // once the loop ends.
                    _jobManager.ShouldReprioritize = false;

                    // Boxes are visited in ascending BoxStart order, so their jobs are handed to
                    // the job manager in that order.
                    foreach (var box in boreholeState.Boxes.OrderBy(x => x.Value.BoxStart))
                    {
                        var boxJobs = _jobsInProgress.ContainsKey(box.Key) ? _jobsInProgress[box.Key] : new BoxJobsInProgress();
                        // Every added masking product is checked for each box, queuing a normal
                        // download only where the box lacks the file.
                        foreach (var productSubsection in msg.ProductsToAdd)
                        {
                            AddJobsForMissingFiles(store, projectId, boreholeId, productSubsection, box.Value, boxJobs);
                        }

                        if (boxJobs.HasJobsInProgress)
                        {
                            // Passes the ids of all visible layers, not only the added products,
                            // so jobs for layers no longer shown can be lowered.
                            boxJobs.ReducePriorityIfNotInLayers(layers.Select(x => x.Product.UniqueId));
                            _jobsInProgress[box.Key] = boxJobs;
                        }
                        else
                        {
                            _jobsInProgress.Remove(box.Key);
                        }
                    }

                    _jobManager.ShouldReprioritize = true;

                    var holder = GetDownloadHolder(boreholeId);
                    if (holder.HasJobs)
                    {
                        // Progress is dispatched only for the products this message added, one
                        // LayerDownloadsProgressChangeMessage each.
                        foreach (var productSubsection in msg.ProductsToAdd)
                        {
                            var layerId = productSubsection.UniqueId;
                            var layerDownloadsCount = holder.LayerDownloadCount(layerId);
                            store.Dispatch(new LayerDownloadsProgressChangeMessage(boreholeId, layerId, layerDownloadsCount));
                        }
                    }
                    else
                    {
                        store.Dispatch(new AllLayerDownloadsDoneMessage(boreholeId));
                        _boreholeDownloadProgress.Remove(boreholeId);
                    }

                    break;
                }
                case "AddCoreMaskingLayersMessage":
                {
                    // Read as CoreMaskingLayersConfiguredMessage; ProductsToAdd here is a set of
                    // key/value pairs of products.
                    var msg = message.To<CoreMaskingLayersConfiguredMessage>();
                    var boreholeId = msg.BoreholeId;
                    var projectId = msg.ProjectId;
                    var boreholeState = store.State.GetBoreholeState(boreholeId);
                    if (boreholeState == null)
                        return;

                    var layers = store.State.GetLayerConfigForBorehole(boreholeId).VisibleLayers?.ToList();

                    if (layers == null)
                        return;

                    _jobManager.ShouldReprioritize = false;

                    foreach (var box in boreholeState.Boxes.OrderBy(x => x.Value.BoxStart))
                    {
                        var boxJobs = _jobsInProgress.ContainsKey(box.Key) ? _jobsInProgress[box.Key] : new BoxJobsInProgress();
                        foreach (var productSubsection in msg.ProductsToAdd)
                        {
                            // The key product is always checked; the paired value product is
                            // checked too, but only when it is not null.
                            AddJobsForMissingFiles(store, projectId, boreholeId, productSubsection.Key, box.Value, boxJobs);
                            if (productSubsection.Value != null)
                                AddJobsForMissingFiles(store, projectId, boreholeId, productSubsection.Value, box.Value, boxJobs);
                        }

                        if (boxJobs.HasJobsInProgress)
                        {
                            boxJobs.ReducePriorityIfNotInLayers(layers.Select(x => x.Product.UniqueId));
                            _jobsInProgress[box.Key] = boxJobs;
                        }
                        else
                        {
                            _jobsInProgress.Remove(box.Key);
                        }
                    }

                    _jobManager.ShouldReprioritize = true;

                    var holder = GetDownloadHolder(boreholeId);
                    if (holder.HasJobs)
                    {
                        foreach (var productSubsection in msg.ProductsToAdd)
                        {
                            // Progress is reported under the key product's id only; the paired
                            // value product gets no separate message.
                            var layerId = productSubsection.Key.UniqueId;
                            var layerDownloadsCount = holder.LayerDownloadCount(layerId);
                            store.Dispatch(new LayerDownloadsProgressChangeMessage(boreholeId, layerId, layerDownloadsCount));
                        }
                    }
                    else
                    {
                        store.Dispatch(new AllLayerDownloadsDoneMessage(boreholeId));
                        _boreholeDownloadProgress.Remove(boreholeId);
                    }


                    break;
                }
                case "ShowLayerMessage":
                {
                    // Queues normal downloads for the newly shown product in every box of the
                    // current borehole.
                    var msg = message.To<ShowLayerMessage>();
                    var boreholeId = store.State.NavigationState.BoreholeId;
                    var projectId = store.State.NavigationState.ProjectId;
                    var boreholeState = store.State.GetBoreholeState(boreholeId);
                    // Also stops when the borehole has no box map, since the loop below would have
                    // nothing to iterate.
                    if (boreholeState?.Boxes == null)
                        return;

                    // Have to get ALL visible layers (in case we need to do reprioritization)
                    var layers = store.State.GetLayerConfigForBorehole(boreholeId).VisibleLayers?.ToList();

                    if (layers == null)
                        return;

                    _jobManager.ShouldReprioritize = false;

                    foreach (var box in boreholeState.Boxes.OrderBy(x => x.Value.BoxStart))
                    {
                        var boxJobs = _jobsInProgress.ContainsKey(box.Key) ? _jobsInProgress[box.Key] : new BoxJobsInProgress();
                        // Only the shown product is checked; downloads for other visible layers
                        // are left as they are.
                        AddJobsForMissingFiles(store, projectId, boreholeId, msg.ProductToAdd, box.Value, boxJobs);

                        if (boxJobs.HasJobsInProgress)
                        {
                            boxJobs.ReducePriorityIfNotInLayers(layers.Select(x => x.Product.UniqueId));
                            _jobsInProgress[box.Key] = boxJobs;
                        }
                        else
                        {
                            _jobsInProgress.Remove(box.Key);
                        }
                    }

                    _jobManager.ShouldReprioritize = true;

                    var holder = GetDownloadHolder(boreholeId);
                    if (holder.HasJobs)
                    {
                        // Reports the remaining count for the shown layer alone.
                        var layerId = msg.ProductToAdd.UniqueId;
                        var layerDownloadsCount = holder.LayerDownloadCount(layerId);
                        store.Dispatch(new LayerDownloadsProgressChangeMessage(boreholeId, layerId, layerDownloadsCount));
                    }
                    else
                    {
                        store.Dispatch(new AllLayerDownloadsDoneMessage(boreholeId));
                        _boreholeDownloadProgress.Remove(boreholeId);
                    }
                    break;
                }
                case "ChangeLayerMessage":
                {
                    // A changed layer is treated like a newly shown one: its product is checked in
                    // every box for missing files.
                    var msg = message.To<ChangeLayerMessage>();
                    var boreholeId = store.State.NavigationState.BoreholeId;
                    var projectId = store.State.NavigationState.ProjectId;
                    var boreholeState = store.State.GetBoreholeState(boreholeId);
                    if (boreholeState?.Boxes == null)
                        return;

                    // Have to get ALL visible layers (in case we need to do reprioritization)
                    var layers = store.State.GetLayerConfigForBorehole(boreholeId).VisibleLayers?.ToList();

                    if (layers == null)
                        return;

                    _jobManager.ShouldReprioritize = false;

                    foreach (var box in boreholeState.Boxes.OrderBy(x => x.Value.BoxStart))
                    {
                        var boxJobs = _jobsInProgress.ContainsKey(box.Key) ? _jobsInProgress[box.Key] : new BoxJobsInProgress();
                        // Uses the product of the modified layer carried by the message.
                        AddJobsForMissingFiles(store, projectId, boreholeId, msg.ModifiedLayer.Product, box.Value, boxJobs);

                        if (boxJobs.HasJobsInProgress)
                        {
                            boxJobs.ReducePriorityIfNotInLayers(layers.Select(x => x.Product.UniqueId));
                            _jobsInProgress[box.Key] = boxJobs;
                        }
                        else
                        {
                            _jobsInProgress.Remove(box.Key);
                        }
                    }

                    _jobManager.ShouldReprioritize = true;

                    var holder = GetDownloadHolder(boreholeId);
                    if (holder.HasJobs)
                    {
                        var layerId = msg.ModifiedLayer.Product.UniqueId;
                        var layerDownloadsCount = holder.LayerDownloadCount(layerId);
                        store.Dispatch(new LayerDownloadsProgressChangeMessage(boreholeId, layerId, layerDownloadsCount));
                    }
                    else
                    {
                        store.Dispatch(new AllLayerDownloadsDoneMessage(boreholeId));
                        _boreholeDownloadProgress.Remove(boreholeId);
                    }
                    break;
                }
                case "HideLayerMessage":
                {
                    // Hiding queues nothing; it only lowers the priority of tracked jobs whose
                    // layers are no longer in the visible list.
                    var boreholeId = store.State.NavigationState.BoreholeId;
                    var boreholeState = store.State.GetBoreholeState(boreholeId);
                    if (boreholeState?.Boxes == null)
                        return;

                    // Have to get ALL visible layers (in case we need to do reprioritization)
                    var layers = store.State.GetLayerConfigForBorehole(boreholeId).VisibleLayers?.ToList();

                    if (layers == null)
                        return;

                    _jobManager.ShouldReprioritize = false;

                    foreach (var box in boreholeState.Boxes.OrderBy(x => x.Value.BoxStart))
                    {
                        // Boxes without a tracker get a throwaway empty one, which the else branch
                        // removes again, so only already-tracked boxes are affected.
                        var boxJobs = _jobsInProgress.ContainsKey(box.Key) ? _jobsInProgress[box.Key] : new BoxJobsInProgress();

                        if (boxJobs.HasJobsInProgress)
                        {
                            boxJobs.ReducePriorityIfNotInLayers(layers.Select(x => x.Product.UniqueId));
                            _jobsInProgress[box.Key] = boxJobs;
                        }
                        else
                        {
                            _jobsInProgress.Remove(box.Key);
                        }
                    }

                    _jobManager.ShouldReprioritize = true;

                    var holder = GetDownloadHolder(boreholeId);
                    if (holder.HasJobs)
                    {
                        // Builds a map of every still-visible layer id to its remaining download
                        // count and sends it in one AllLayerDownloadsProgressChangeMessage.
                        var idsToRemainingJobsCount = new Dictionary<string, int>();
                        foreach (var layer in layers)
                        {
                            var layerId = layer.Product.UniqueId;
                            idsToRemainingJobsCount[layerId] = holder.LayerDownloadCount(layerId);
                        }

                        store.Dispatch(new AllLayerDownloadsProgressChangeMessage(boreholeId, idsToRemainingJobsCount));
                    }
                    else
                    {
                        store.Dispatch(new AllLayerDownloadsDoneMessage(boreholeId));
                        _boreholeDownloadProgress.Remove(boreholeId);
                    }
                    break;
                }
                case "LayersConfiguredMessage":
                {
                    // Queues normal downloads for every visible layer in every box of the current
                    // borehole, used when the whole layer setup is applied.
                    var projectId = store.State.NavigationState.ProjectId;
                    var boreholeId = store.State.NavigationState.BoreholeId;
                    var boreholeState = store.State.GetBoreholeState(boreholeId);
                    if (boreholeState == null)
                        return;

                    if (boreholeState?.Boxes == null)
                        return;

                    var layers = store.State.GetLayerConfigForBorehole(boreholeId).VisibleLayers?.ToList();

                    if (layers == null)
                        return;

                    _jobManager.ShouldReprioritize = false;

                    foreach (var box in boreholeState.Boxes.OrderBy(x => x.Value.BoxStart))
                    {
                        var boxJobs = _jobsInProgress.ContainsKey(box.Key) ? _jobsInProgress[box.Key] : new BoxJobsInProgress();
                        foreach (var layer in layers)
                        {
                            // One call per layer per box, so with 3 layers and 10 boxes there are
                            // 30 checks, each queuing at most one normal job.
                            AddJobsForMissingFiles(store, projectId, boreholeId, layer.Product, box.Value, boxJobs);
                        }

                        if (boxJobs.HasJobsInProgress)
                        {
                            boxJobs.ReducePriorityIfNotInLayers(layers.Select(x => x.Product.UniqueId));
                            _jobsInProgress[box.Key] = boxJobs;
                        }
                        else
                        {
                            _jobsInProgress.Remove(box.Key);
                        }
                    }

                    _jobManager.ShouldReprioritize = true;

                    var holder = GetDownloadHolder(boreholeId);
                    if (holder.HasJobs)
                    {
                        // As with hiding, the counts for all visible layers are sent together
                        // rather than one message per layer.
                        var idsToRemainingJobsCount = new Dictionary<string, int>();
                        foreach (var layer in layers)
                        {
                            var layerId = layer.Product.UniqueId;
                            idsToRemainingJobsCount[layerId] = holder.LayerDownloadCount(layerId);
                        }

                        store.Dispatch(new AllLayerDownloadsProgressChangeMessage(boreholeId, idsToRemainingJobsCount));
                    }
                    else
                    {
                        store.Dispatch(new AllLayerDownloadsDoneMessage(boreholeId));
                        _boreholeDownloadProgress.Remove(boreholeId);
                    }
                    break;
                }
                case "BoxDownloadJobCompleted":
                {
                    // Handles a finished job raised through the JobsDone handler attached when the
                    // job was queued.
                    var msg = message.To<BoxDownloadJobCompleted>();
                    // A box no longer tracked, a job that is not a BaseFileDownloadJob, or a layer
                    // without tracked jobs ends handling, so repeated or unknown completions
                    // change no counts.
                    if (!_jobsInProgress.ContainsKey(msg.BoxId))
                        return;

                    var jobsInProgress = _jobsInProgress[msg.BoxId];
                    if (!(msg.Job is BaseFileDownloadJob))
                        return;

                    var job = (BaseFileDownloadJob)msg.Job;
                    if (!jobsInProgress.HasJobsForLayer(job.Product.UniqueId))
                        return;

                    // Decrements the borehole's count for the job's layer and stops the job in the
                    // box tracker, then drops either container if it is now empty.
                    var holder = GetDownloadHolder(msg.BoreholeId);
                    holder.RemoveJobForLayer(job.Product.UniqueId);
                    jobsInProgress.Stop(job);

                    if (!jobsInProgress.HasJobsInProgress)
                        _jobsInProgress.Remove(msg.BoxId);

                    if (!holder.HasJobs)
                        _boreholeDownloadProgress.Remove(msg.BoreholeId);

                    // Counts are always updated, but progress messages go out only for the
                    // borehole currently navigated to.
                    if (msg.BoreholeId != store.State.NavigationState.BoreholeId)
                        return;

                    // The holder may already be out of the dictionary, but this local reference
                    // still answers; zero remaining sends LayerDownloadsCompleteMessage, any other
                    // count sends a progress change with that count.
                    var remainingJobsCount = holder.LayerDownloadCount(job.Product.UniqueId);
                    if (remainingJobsCount == 0)
                        store.Dispatch(new LayerDownloadsCompleteMessage(msg.BoreholeId, job.Product.UniqueId));
                    else
                        store.Dispatch(new LayerDownloadsProgressChangeMessage(msg.BoreholeId, job.Product.UniqueId, remainingJobsCount));

                    break;
                }
                case "SelectBoxMessage":
                {
                    // Project, borehole and box ids all come from navigation state, and any null
                    // one ends handling before anything changes.
                    var projectId = store.State.NavigationState.ProjectId;

                    if (projectId == null)
                        return;

                    var boreholeId = store.State.NavigationState.BoreholeId;

                    if (boreholeId == null)
                        return;

                    var boxId = store.State.NavigationState.BoxId;

                    if (boxId == null)
                        return;

                    // The selected box becomes the only visible box, replacing whatever
                    // VisibleBoxesMessage set earlier.
                    _visibleBoxes = new List<string> { boxId };

                    // Looks the borehole up by project and borehole id, unlike the other branches
                    // which use GetBoreholeState.
                    var boreholeState = store.State.GetBorehole(projectId, boreholeId);

                    if (boreholeState == null)
                        return;

                    _jobManager.ShouldReprioritize = false;

                    foreach (var box in boreholeState.Boxes)
                    {
                        if (box.Key == boxId)
                        {
                            // Only the selected box gets new jobs: for each visible layer an HD
                            // download is queued before the normal one, where missing.
                            var boxJobs = _jobsInProgress.ContainsKey(box.Key) ? _jobsInProgress[box.Key] : new BoxJobsInProgress();
                            var layers = store.State.GetLayerConfigForBorehole(boreholeId).VisibleLayers?.ToList();
                            if (layers != null)
                            {
                                foreach (var layer in layers)
                                {
                                    AddHdJobForMissingFiles(store, projectId, boreholeId, layer.Product, box.Value, boxJobs);
                                    AddJobsForMissingFiles(store, projectId, boreholeId, layer.Product, box.Value, boxJobs);
                                }
                            }

                            if (boxJobs.HasJobsInProgress)
                                _jobsInProgress[box.Key] = boxJobs;
                            else
                                _jobsInProgress.Remove(box.Key);

                            // The selected box's tracker is raised to visible after its jobs are
                            // added.
                            boxJobs.ToVisible();
                        }
                        else
                        {
                            // Every other tracked box is set to active, the middle level between
                            // visible and background.
                            if (_jobsInProgress.ContainsKey(box.Key))
                                _jobsInProgress[box.Key].ToActive();
                        }
                    }

                    _jobManager.ShouldReprioritize = true;
                    break;
                }
                case "UnselectBoreholeMessage":
                case "UnselectProject":
                {
                    // Leaving the borehole or project clears the visible boxes and pushes every
                    // non-background tracker to background; trackers and their jobs are kept.
                    _visibleBoxes = new List<string>();

                    _jobManager.ShouldReprioritize = false;

                    foreach (var boxJobs in _jobsInProgress.Values.Where(x => !x.IsBackground))
                        boxJobs.ToBackground();

                    _jobManager.ShouldReprioritize = true;
                    break;
                }
                case "VisibleBoxesMessage":
                {
                    var msg = message.To<VisibleBoxesMessage>();
                    // Replaces the visible list with the ids in the message; tracked boxes in it
                    // go to visible, all other tracked boxes go to active.
                    _visibleBoxes = msg.VisibleBoxIds.ToList();

                    _jobManager.ShouldReprioritize = false;

                    foreach (var boxJobs in _jobsInProgress)
                    {
                        if (_visibleBoxes.Contains(boxJobs.Key))
                            boxJobs.Value.ToVisible();
                        else
                            boxJobs.Value.ToActive();
                    }

                    _jobManager.ShouldReprioritize = true;
                    break;
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Queues a normal-image download for one product in one box when the box lacks that file
        /// and no normal download for it is already running, then sets the layer's job priority
        /// from the box's state.
        /// </summary>
        private void AddJobsForMissingFiles(IStore<AppState> store, string projectId, string boreholeId, ImageProductSubSection product, BoxState boxState, BoxJobsInProgress boxJobs)
        {
            var layerId = product.UniqueId;
            // Captured before any job is added so the box can be promoted to visible only when it
            // goes from having no jobs to having some.
            var hasJobsInProgress = boxJobs.HasJobsInProgress;

            var jobsInProgress = boxJobs.JobsInProgressForLayer(layerId);
            // Falls back to default(BoxProduct) when the box has no product map or no entry for
            // this layer.
            var boxProduct = ((boxState.BoxProducts?.ContainsKey(layerId) ?? false) ? boxState.BoxProducts[layerId] : default(BoxProduct));
            var holder = GetDownloadHolder(boreholeId);

            if (!boxProduct.Normal && !jobsInProgress.NormalDownloadInProgress)
            {
                // adding normal job

                var job = new DownloadNormalImage(product, _fileProvider, boxState._id);

                // The completion handler is attached before the job is queued, so it is in place
                // before the job manager can run it; it dispatches BoxDownloadJobCompleted with
                // this box and borehole.
                job.JobsDone += (sender, args) => store.Dispatch(new BoxDownloadJobCompleted(projectId, boreholeId, boxState._id, job));

                // The job is recorded in the layer tracker before it reaches the job manager, so a
                // completion always finds it tracked.
                jobsInProgress.StartJob(job);

                store.Dispatch(new BoxDownloadJobQueued(boreholeId, boxState._id, job));

                _jobManager.AddJob(job);

                // Each queued job adds one to the borehole's count for this layer, matched by
                // RemoveJobForLayer when the job completes.
                holder.AddJobForLayer(layerId);
            }

            // Priority is set even when no new job was queued here, so jobs already running for
            // the layer follow the box's current visibility.
            if (jobsInProgress.AnyJobs)
            {
                if (!hasJobsInProgress && _visibleBoxes.Contains(boxState._id))
                    boxJobs.ToVisible();

                if (boxJobs.IsVisible)
                    jobsInProgress.ToVisiblePriority();
                else
                    jobsInProgress.ToActivePriority();
            }
            else
            {
                // A layer with no jobs is dropped from the box tracker so it does not count toward
                // HasJobsInProgress.
                boxJobs.RemoveJobTracking(layerId);
            }
        }

        /// <summary>
        /// Like AddJobsForMissingFiles but for HD downloads; it differs in not dispatching
        /// BoxDownloadJobQueued.
        /// </summary>
        private void AddHdJobForMissingFiles(IStore<AppState> store, string projectId, string boreholeId, ImageProductSubSection product, BoxState boxState, BoxJobsInProgress boxJobs)
        {
            var layerId = product.UniqueId;
            var hasJobsInProgress = boxJobs.HasJobsInProgress;

            var jobsInProgress = boxJobs.JobsInProgressForLayer(layerId);
            var boxProduct = ((boxState.BoxProducts?.ContainsKey(layerId) ?? false) ? boxState.BoxProducts[layerId] : default(BoxProduct));
            var holder = GetDownloadHolder(boreholeId);

            // HD downloads are considered only for image products.
            if (product.Type == ProductType.Image) //Mosaic Images
            {
                // An HD job is needed when the box has no HD id or no HD modified time, the
                // product has an HD product id, and no HD download for the layer is already
                // running.
                if (boxProduct.HdId == null || !boxProduct.HdModified.HasValue)
                {
                    if (product.HdProductId != null && !jobsInProgress.HdDownloadInProgress)
                    {
                        // adding hd job

                        var job = new DownloadHdImage(product, _fileProvider, boxState._id);

                        // Completion is reported through the same BoxDownloadJobCompleted path as
                        // normal downloads.
                        job.JobsDone += (sender, args) => store.Dispatch(new BoxDownloadJobCompleted(projectId, boreholeId, boxState._id, job));

                        jobsInProgress.StartJob(job);

                        _jobManager.AddJob(job);

                        holder.AddJobForLayer(layerId);
                    }
                }
            }

            // Same priority and cleanup rules as for normal downloads.
            if (jobsInProgress.AnyJobs)
            {
                if (!hasJobsInProgress && _visibleBoxes.Contains(boxState._id))
                    boxJobs.ToVisible();

                if (boxJobs.IsVisible)
                    jobsInProgress.ToVisiblePriority();
                else
                    jobsInProgress.ToActivePriority();
            }
            else
            {
                boxJobs.RemoveJobTracking(layerId);
            }
        }

        /// <summary>
        /// Returns the borehole's holder, creating and storing an empty one on first use; callers
        /// remove it again once it reports no jobs.
        /// </summary>
        private LayerDownloadProgressHolder GetDownloadHolder(string boreholeId)
        {
            if (!_boreholeDownloadProgress.TryGetValue(boreholeId, out var holder))
            {
                holder = new LayerDownloadProgressHolder();
                _boreholeDownloadProgress[boreholeId] = holder;
            }

            return holder;
        }

        #endregion

    }
}
