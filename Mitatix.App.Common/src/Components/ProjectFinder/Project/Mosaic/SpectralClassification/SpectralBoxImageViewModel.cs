/*
 * Drives the classified spectral image shown over one box. It mirrors opacity and background from
 * the borehole's classification state and configures class numbers for the box's class group that
 * matches the selected filter. It also decides when the shared image is exposed through Image.
 * Update calls Initialize, which builds the SpectralDisplayImage once per project and borehole
 * pair, and then compares change stamps from the state before reconfiguring or notifying. When
 * configuration yields no value or throws, DownloadData schedules a download job for that class
 * group through the store, and that Update stops early.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.SpectralOperations;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    public class SpectralBoxImageViewModel : MvxComponent<AppState>
    {
        private readonly IClassNumberRetriever _classNumberRetriever;
        private readonly ISpectralFileRetriever _spectralFileRetriever;

        private bool _isVisible;
        /// <summary>
        /// One download job per class group; an entry blocks new downloads for that group unless
        /// its job has failed.
        /// </summary>
        private readonly SafeDictionary<MultiSomClassGroupState, DownloadSpectralDataForClassGroup> _jobs = new SafeDictionary<MultiSomClassGroupState, DownloadSpectralDataForClassGroup>();
        /// <summary>
        /// Mirrors the state's ShowClassification flag as last seen by Update; while it is false,
        /// the ShowSpectralImage and IsVisible setters store their value but leave Image and
        /// notifications alone.
        /// </summary>
        private bool _showEnabled;
        private string _boreholeId;
        private string _projectId;
        private bool _showSpectralImage;
        /// <summary>
        /// The one display image for the current borehole; Image either points to it or is null, so
        /// hiding the image never discards it.
        /// </summary>
        private SpectralDisplayImage _image;

        public bool ShowSpectralImage
        {
            get { return _showSpectralImage; }
            set
            {
                if (_showSpectralImage == value)
                    return;
                _showSpectralImage = value;
                if (!_showEnabled)
                    return;
                if (_showSpectralImage == true)
                    Image = _image;
                else
                    Image = null;

                RaisePropertyChanged(() => ShowSpectralImage);
                RaisePropertyChanged(() => Image);
            }
        }
        public SpectralDisplayImage Image { get; private set; }
        public string BoxId { get; set; }
        public int Rotation { get; private set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Writes through to the shared _image, so the setting persists while Image is null; the
        /// notification raised is the one for Image.
        /// </summary>
        public bool BlackBackground
        {
            get { return _image.BlackBackground; }
            set
            {
                _image.BlackBackground = value;
                RaisePropertyChanged(() => Image);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                if (!_showEnabled)
                    return;
                if (_isVisible == true)
                    Image = _image;
                else
                    Image = null;

                RaisePropertyChanged(() => Image);
            }
        }

        public double Opacity { get; set; }

        public SpectralBoxImageViewModel(IStore<AppState> store, IClassNumberRetriever classNumberRetriever, ISpectralFileRetriever spectralFileRetriever) : base(store)
        {
            _classNumberRetriever = classNumberRetriever;
            _spectralFileRetriever = spectralFileRetriever;
        }

        public virtual void Init(string boxId)
        {
            BoxId = boxId;
        }

        /// <summary>
        /// Rebuilds _image only when navigation moves to a new pair with both ids present; for
        /// example, revisiting the same pair keeps the existing image and its background setting.
        /// </summary>
        private void Initialize(AppState state)
        {
            if (_projectId == state.NavigationState.ProjectId && _boreholeId == state.NavigationState.BoreholeId)
                return;
            if (state.NavigationState.ProjectId == null || state.NavigationState.BoreholeId == null) return;
            _boreholeId = state.NavigationState.BoreholeId;
            _projectId = state.NavigationState.ProjectId;
            var boreholeState = state.GetBoreholeState(_boreholeId);
            _image = new SpectralDisplayImage(_classNumberRetriever, boreholeState.SpectralClassification);
        }

        private void DownloadData(MultiSomClassGroupState selectedMultiSom)
        {
            if (selectedMultiSom == null) return;
            DownloadSpectralDataForClassGroup j = null;
            // Any existing job that is not in Failed status suppresses a new one; a failed job is
            // replaced in _jobs.
            if (_jobs.TryGetValue(selectedMultiSom, out j) && j.Status != JobStatus.Failed) return;

            // Captured into locals so the completion message carries the ids that were current
            // when the job was scheduled, even if navigation changes before the job completes.
            var currentProjectId = _projectId;
            var currentBoxId = BoxId;
            var currentBoreholeId = _boreholeId;

            j = new DownloadSpectralDataForClassGroup(_spectralFileRetriever, BoxId, selectedMultiSom);
            _jobs[selectedMultiSom] = j;
            var message = new ScheduleJobMessage(j, completeJob => new BoxDownloadJobCompleted(currentProjectId, currentBoreholeId, currentBoxId, completeJob));
            // The started message is dispatched before the schedule message, so it reaches the
            // store first.
            Dispatch(new DownloadSpectralDataStarted(currentProjectId, currentBoreholeId, BoxId, selectedMultiSom, j));
            Dispatch(message);
        }

        protected override async void Update(AppState appState)
        {
            Initialize(appState);

            var boreholeState = appState.GetBoreholeState(_boreholeId);

            if (boreholeState == null) return;

            var classificationState = boreholeState.SpectralClassification;

            var box = appState.GetBoxState(BoxId);
            var hasChanged = false;
            // Opacity and background are synced on every Update, before any early return that
            // depends on the image.
            if (Opacity != boreholeState.SpectralClassification.Opacity)
            {
                Opacity = boreholeState.SpectralClassification.Opacity;
                RaisePropertyChanged(() => Opacity);
            }
            if (BlackBackground != boreholeState.SpectralClassification.BlackBackground)
            {
                BlackBackground = boreholeState.SpectralClassification.BlackBackground;
            }

            // The non-short-circuit | makes both DidChange calls run even when the first is true;
            // a filter or box change reconfigures class numbers, and a failure ends this Update
            // before any image or notification work.
            if (DidChange(classificationState.SelectedSpectralClassificationFilter.LastUpdated("SelectedClassificationFilterLastUpdated"))
                | DidChange(box.ChangedDate, "BoxState.ChangedDate"))
            {
                if (!await DidConfigureClassNumbers(box, classificationState))
                    return;

                hasChanged = true;
            }

            // With the image toggle off, nothing below runs, so _showEnabled keeps its last value.
            if (!ShowSpectralImage)
                return;
            if (DidChange(classificationState.SelectedClassificationMappings.LastUpdated("SelectedClassificationMappingsLastUpdated"),
                    classificationState.EditableMineralClassMappings.LastUpdated("EditableMineralClassMappingsLastUpdated"),
                    classificationState.SelectedClassNumbers.LastUpdated("SelectedClassNumbersLastUpdated")))
                hasChanged = true;

            if (boreholeState.SpectralClassification.ShowClassification)
            {
                _showEnabled = true;
                if (IsVisible)
                {
                    // Image is attached only once there is at least one selected mapping; with
                    // zero mappings it stays as it was.
                    if (Image != _image && classificationState.SelectedClassificationMappings.Object.Count > 0 && ShowSpectralImage)
                    {
                        Image = _image;
                        hasChanged = true;
                    }
                }
                else
                {
                    Image = null;
                }
            }
            else
            {
                _showEnabled = false;
                Image = null;
                return;
            }

            // One notification covers every reason for a change, and it is raised only while the
            // box is visible.
            if (hasChanged && _isVisible)
            {
                RaisePropertyChanged(() => Image);
            }

        }

        /// <summary>
        /// Matches the box's class group by the selected filter's sensor and SOM level name and
        /// returns true only when configuration yields a value, after copying the box rotation. If
        /// no group matches, the null is passed to Configure as it is, and on failure DownloadData
        /// ignores it.
        /// </summary>
        private async Task<bool> DidConfigureClassNumbers(BoxState state, SpectralClassificationState classificationState)
        {
            if (classificationState.SelectedSpectralClassificationFilter.Object == null) return false;

            var selectedFilter =
                state.ClassGroups.Values.FirstOrDefault(
                    x => x.Sensor == classificationState.SelectedSpectralClassificationFilter.Object.Sensor
                         && x.SomLevel == classificationState.SelectedSpectralClassificationFilter.Object.ClassificationGroup.SOMLEVELNAME);

            try
            {

                var configure = await _classNumberRetriever.Configure(BoxId, selectedFilter);
                if (!configure.HasValue)
                    return OnFailureDownloadConfigurationData(selectedFilter);

                Rotation = state.Rotation;
                RaisePropertyChanged(() => Rotation);
                return true;
            }
            catch (Exception)
            {
                return OnFailureDownloadConfigurationData(selectedFilter);

            }
        }

        /// <summary>
        /// Both failure paths of configuration go through here, scheduling a download and returning
        /// false so that Update stops.
        /// </summary>
        private bool OnFailureDownloadConfigurationData(MultiSomClassGroupState selectedFilter)
        {
            DownloadData(selectedFilter);
            return false;
        }

    }
}
