/*
 * View-side pieces for image download failures and running jobs. LayerDownloadInfoViewModel turns
 * the failure maps in LayerDownloadInfoState into a bindable list of ErrorDisplay rows, reusing
 * rows by a box-and-product key and removing those no longer present. Each row's retry command
 * dispatches RetryImageDownloadMessage. BoxJobsInProgress and LayerJobsInProgress track, per box
 * and per layer, the normal and HD download jobs in progress and push priority changes (active,
 * visible, background) down to those jobs.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers
{
    public class LayerDownloadInfoViewModel : MvxComponent<AppState>
    {
        public ObservableCollection<ErrorDisplay> Errors { get; } = new ObservableCollection<ErrorDisplay>();
        public bool HasErrors => Errors.Any();

        public LayerDownloadInfoViewModel(IStore<AppState> store) : base(store) {}

        /// <summary>
        /// Maps row key to its ErrorDisplay in Errors, so Update can refresh a row's loading flag
        /// instead of recreating it; the two collections are always added to and removed from
        /// together.
        /// </summary>
        private readonly Dictionary<string, ErrorDisplay> _errorsLookup = new Dictionary<string, ErrorDisplay>();

        protected override void Update(AppState state)
        {
            // The reducer stamps ModifiedDate on each handled message, so an unchanged date means
            // there is nothing to rebuild.
            if (!DidChange(state.LayerDownloadInfo.ModifiedDate)) return;

            var taskBoxErrors = state.LayerDownloadInfo.FailedDownloads.ToList();
            var hdBoxErrors = state.LayerDownloadInfo.HdFailedDownloads.ToList();
            // Collects every key seen in this pass; rows whose key is missing at the end are
            // dropped.
            var currentKeys = new HashSet<string>();

            foreach (var boxError in taskBoxErrors)
            {
                var boxId = boxError.Key;
                var box = AppStateSelectors.GetBox(state, boxId);

                // Failures for boxes that GetBox cannot resolve are skipped, and because their
                // keys never reach currentKeys, any existing row for them is removed below.
                if (box == null)
                {
                    continue;
                }

                foreach (var productError in boxError.Value.Values.ToList())
                {
                    // Box id and product UniqueId concatenated; the HD loop appends "HD", so a
                    // product can show a normal row and an HD row at once.
                    var key = $"{boxId}{productError.Product.UniqueId}";
                    currentKeys.Add(key);

                    if (_errorsLookup.ContainsKey(key))
                    {
                        var hdExisting = _errorsLookup[key];
                        // Existing rows only get IsLoading refreshed; their label and error text
                        // stay as first created.
                        hdExisting.IsLoading = productError.Retrying;
                    }
                    else
                    {
                        // Label example: box "B7" with a non-core product of sensor name "S" and
                        // alias "A" gives "B7 S A", while a Core product gives "B7 A". The command
                        // captures this FailedDownload's box and product.
                        var item = new ErrorDisplay(
                            new MvxCommand(() => { Dispatch(new RetryImageDownloadMessage(productError.BoxId, productError.Product)); }),
                            productError.Retrying,
                            box.Name +
                                (productError.Product.Sensor == Sensor.Core
                                    ? ""
                                    : $" {productError.Product.SensorName}") + " " +
                                productError.Product.AliasName,
                            productError.Error);

                        _errorsLookup[key] = item;
                        Errors.Add(item);
                    }
                }
            }

            foreach (var boxError in hdBoxErrors)
            {
                var boxId = boxError.Key;
                var box = AppStateSelectors.GetBox(state, boxId);

                if (box == null)
                {
                    continue;
                }

                foreach (var productError in boxError.Value.Values)
                {
                    var key = $"{boxId}{productError.Product.UniqueId}HD";
                    currentKeys.Add(key);

                    if (_errorsLookup.ContainsKey(key))
                    {
                        var hdExisting = _errorsLookup[key];
                        hdExisting.IsLoading = productError.Retrying;
                    }
                    else
                    {
                        // HD rows dispatch the retry with hd true and are labelled like "B7 HD A".
                        var item = new ErrorDisplay(
                            new MvxCommand(() => { Dispatch(new RetryImageDownloadMessage(productError.BoxId, productError.Product, true)); }),
                            productError.Retrying,
                            box.Name +
                                $" HD {productError.Product.AliasName}",
                            productError.Error);

                        _errorsLookup[key] = item;
                        Errors.Add(item);
                    }
                }
            }

            //remove any old ones
            foreach (var item in _errorsLookup.Where(x => !currentKeys.Contains(x.Key)).ToList())
            {
                // Iterates a ToList snapshot, since removing from _errorsLookup while enumerating
                // it directly would throw.
                Errors.Remove(item.Value);
                _errorsLookup.Remove(item.Key);
            }
            // HasErrors is computed from Errors, so its change is announced explicitly after each
            // rebuild.
            RaisePropertyChanged(() => HasErrors);
        }
    }

    /// <summary>
    /// One bindable error row: a fixed label and error text, a retry command, and a loading flag
    /// that the view model keeps in step with FailedDownload.Retrying.
    /// </summary>
    public class ErrorDisplay : MvxNotifyPropertyChanged
    {
        public ErrorDisplay(ICommand retryCommand, bool isLoading, string message, string secondary)
        {
            RetryCommand = retryCommand;
            IsLoading = isLoading;
            Message = message;
            Secondary = secondary;
        }

        public ICommand RetryCommand { get; }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (IsLoading == value) return;
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        public string Message { get; }
        public string Secondary { get; }
    }

    /// <summary>
    /// Tracks in-progress download jobs for one box, keyed by product UniqueId, along with its
    /// priority mode. Exactly one of IsActive, IsVisible and IsBackground is true: the box starts
    /// active, and each To* method sets one and clears the others.
    /// </summary>
    public class BoxJobsInProgress
    {
        private readonly Dictionary<string, LayerJobsInProgress> _allLayerJobs = new Dictionary<string, LayerJobsInProgress>();
        public bool IsActive { get; private set; } = true;
        private List<string> _activeLayerIds = new List<string>();

        public bool HasJobsInProgress => _allLayerJobs.Count > 0;

        public bool HasJobsForLayer(string productUniqueId)
        {
            return _allLayerJobs.ContainsKey(productUniqueId);
        }

        public bool IsVisible { get; private set; }
        public bool IsBackground { get; private set; }

        /// <summary>
        /// The job's product must already be tracked, since the indexer throws otherwise; the layer
        /// entry is dropped once neither its normal nor its HD job remains.
        /// </summary>
        public void Stop(BaseFileDownloadJob downloadJob)
        {
            LayerJobsInProgress jobsInProgress = _allLayerJobs[downloadJob.Product.UniqueId];

            jobsInProgress.StopJob(downloadJob);

            if (!jobsInProgress.AnyJobs)
            {
                _allLayerJobs.Remove(downloadJob.Product.UniqueId);
            }
        }

        /// <summary>
        /// Get-or-create: an empty entry made here already counts toward HasJobsInProgress until
        /// Stop or RemoveJobTracking removes it.
        /// </summary>
        public LayerJobsInProgress JobsInProgressForLayer(string layerId)
        {
            if (_allLayerJobs.ContainsKey(layerId))
            {
                return _allLayerJobs[layerId];
            }

            var layerJobsInProgress = new LayerJobsInProgress();
            _allLayerJobs[layerId] = layerJobsInProgress;

            return layerJobsInProgress;
        }

        /// <summary>
        /// Each To* method returns at once when already in that mode; otherwise it forwards the
        /// priority to every tracked layer's jobs before setting the flags.
        /// </summary>
        public void ToActive()
        {
            if (IsActive)
            {
                return;
            }

            foreach (var layerJobs in _allLayerJobs)
            {
                layerJobs.Value.ToActivePriority();
            }

            IsActive = true;
            IsVisible = false;
            IsBackground = false;
        }

        public void ToBackground()
        {
            if (IsBackground)
            {
                return;
            }

            foreach (var layerJobs in _allLayerJobs.Values)
            {
                layerJobs.ToBackgroundPriority();
            }

            IsActive = false;
            IsVisible = false;
            IsBackground = true;
        }

        public void ToVisible()
        {
            if (IsVisible)
            {
                return;
            }

            foreach (var layerJobs in _allLayerJobs)
            {
                layerJobs.Value.ToVisiblePriority();
            }

            IsActive = false;
            IsVisible = true;
            IsBackground = false;
        }

        /// <summary>
        /// Drops the entry without changing the priority of any jobs it held.
        /// </summary>
        public void RemoveJobTracking(string layerId)
        {
            _allLayerJobs.Remove(layerId);
        }

        /// <summary>
        /// Layers absent from layerIds go to background priority; listed layers keep their current
        /// priority. Example: with p1 and p2 tracked and layerIds [p1], p1 is unchanged and p2 is
        /// backgrounded.
        /// </summary>
        public void ReducePriorityIfNotInLayers(IEnumerable<string> layerIds)
        {
            _activeLayerIds = layerIds.ToList();

            foreach (var layerJob in _allLayerJobs)
            {
                if (!_activeLayerIds.Contains(layerJob.Key))
                {
                    layerJob.Value.ToBackgroundPriority();
                }
            }
        }
    }

    /// <summary>
    /// Holds at most one HD job and one normal job for a layer; StartJob replaces any previous job
    /// of the same kind.
    /// </summary>
    public class LayerJobsInProgress
    {
        private Boxes.Jobs.DownloadHdImage _hdJob;
        private Boxes.Jobs.DownloadNormalImage _normalJob;

        public bool AnyJobs => NormalDownloadInProgress || HdDownloadInProgress;

        public bool HdDownloadInProgress => _hdJob != null;

        public bool NormalDownloadInProgress => _normalJob != null;

        public void StartJob(Boxes.Jobs.DownloadHdImage job)
        {
            _hdJob = job;
        }

        public void StartJob(Boxes.Jobs.DownloadNormalImage job)
        {
            _normalJob = job;
        }

        /// <summary>
        /// Clears the slot matching the job's type without checking that it is the same instance
        /// that was started.
        /// </summary>
        public void StopJob(BaseFileDownloadJob job)
        {
            if (job is Boxes.Jobs.DownloadNormalImage)
            {
                _normalJob = null;
            }
            else if (job is Boxes.Jobs.DownloadHdImage)
            {
                _hdJob = null;
            }
        }

        /// <summary>
        /// Priority calls go to whichever jobs are present, HD first; with no jobs they do nothing.
        /// </summary>
        public void ToVisiblePriority()
        {
            _hdJob?.ToVisible();
            _normalJob?.ToVisible();
        }

        public void ToBackgroundPriority()
        {
            _hdJob?.ToBackground();
            _normalJob?.ToBackground();
        }

        public void ToActivePriority()
        {
            _hdJob?.ToActive();
            _normalJob?.ToActive();
        }
    }
}
