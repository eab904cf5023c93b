/*
 * Runs a step-by-step wizard that creates report intervals at borehole or project level, and
 * follows the fetch and upload of those intervals through the app store. Init must set ProjectId
 * and BoreholeId before Start, because the step bundles and fetch actions use them and Update
 * closes the wizard while either is null. Start loads five step view models, links them with
 * SetNextStep, hands the first step one ReportIntervalWizardContext built on this view model's own
 * lists, and swaps the borehole and project interval steps when the level changes. The preview
 * step's done callback stores the result and starts the Uploader, which dispatches the creation.
 * Update then reads store state to refill the lists, set loader flags and errors, and write the
 * done message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Lithology.Logging;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ReportManagement
{
    public class ReportIntervalWizardViewModel : MvxComponent<AppState>
    {
        private readonly IMvxViewModelLoader _viewModelLoader;

        /// <summary>
        /// A new command is built on each read; running it closes this component.
        /// </summary>
        public ICommand CloseCommand => new MvxCommand(() => { Close(this); });

        private string _projectId;

        public string ProjectId
        {
            get { return _projectId; }
            set
            {
                if (string.Equals(_projectId, value))
                {
                    return;
                }

                _projectId = value;
                RaisePropertyChanged(() => ProjectId);
            }
        }

        private string _boreholeId;

        public string BoreholeId
        {
            get { return _boreholeId; }
            set
            {
                if (string.Equals(_boreholeId, value))
                {
                    return;
                }

                _boreholeId = value;
                RaisePropertyChanged(() => BoreholeId);
            }
        }
        /// <summary>
        /// Ordered steps shown by the view; Start fills it with four steps, and the level callbacks
        /// swap the second one in place.
        /// </summary>
        public ObservableCollection<IStep> StepsSource { get; } = new ObservableCollection<IStep>();

        /// <summary>
        /// These lists are given by reference to the wizard context in Start, so the store handlers
        /// refill them in place and the steps see the new entries without the context being
        /// rebuilt.
        /// </summary>
        private List<ReportIntervalSettingDto> ReportIntervals { get; } = new List<ReportIntervalSettingDto>();
        private List<GroupedReportIntervalSetting> GroupedReportIntervalSettings { get; } = new List<GroupedReportIntervalSetting>();
        private List<CoreLogState> Lithologies { get; } = new List<CoreLogState>();

        public ReportIntervalWizardViewModel(IMvxViewModelLoader viewModelLoader, IStore<AppState> store) : base(store)
        {
            _viewModelLoader = viewModelLoader;
            // Each loader calls its method when started; the Uploader's method only acts once
            // DoneHandler has stored a wizard result.
            Uploader = new LoaderViewModel(StartIntervalUpload);
            ReportIntervalLoader = new LoaderViewModel(DownloadReportIntervals)
            {
                LoadingMessage = "Loading report intervals...",
            };
            GroupedReportIntervalSettingsLoader = new LoaderViewModel(DownloadGroupedReportIntervalSettings)
            {
                LoadingMessage = "Loading report intervals status...",
            };
        }

        private LoaderViewModel _reportIntervalLoader;

        public LoaderViewModel ReportIntervalLoader
        {
            get { return _reportIntervalLoader; }
            private set
            {
                if (Equals(_reportIntervalLoader, value))
                {
                    return;
                }

                _reportIntervalLoader = value;
                RaisePropertyChanged(() => ReportIntervalLoader);
            }
        }

        private LoaderViewModel _groupedReportIntervalLoader;

        public LoaderViewModel GroupedReportIntervalSettingsLoader
        {
            get { return _groupedReportIntervalLoader; }
            private set
            {
                if (Equals(_groupedReportIntervalLoader, value))
                {
                    return;
                }

                _groupedReportIntervalLoader = value;
                RaisePropertyChanged(() => GroupedReportIntervalSettingsLoader);
            }
        }

        private IStep _selected;

        public IStep SelectedStep
        {
            get { return _selected; }
            set
            {
                // The old step is detached and null is announced before the new step is attached,
                // so bindings see the old step leave first; the last raise comes after AddChild so
                // views see the attached step.
                if (ReferenceEquals(_selected, value)) return;

                if (_selected != null)
                {
                    RemoveChild(_selected);
                    _selected = null;
                    RaisePropertyChanged(() => SelectedStep);
                }

                _selected = value;
                RaisePropertyChanged(() => SelectedStep);
                if (_selected != null) AddChild(_selected);
                RaisePropertyChanged(() => SelectedStep);
            }
        }

        /// <summary>
        /// Built in Start and passed to the first step, which carries it along the step chain.
        /// </summary>
        private ReportIntervalWizardContext _reportIntervalContext;
        private bool _canAddReportInterval;

        private void DownloadReportIntervals()
        {
            // Nothing is fetched without interval management permission; Update starts this loader
            // again when the permission value changes.
            if (CanAddReportInterval)
            {
                // Currently, we retrieve the entire borehole tree, and it comes back as an entire dump of all information (every log interval, etc.)
                // we have no way of inspecting the information.
                // 
                // So instead, we want to invoke a method which we know to be inexpensive, so we don't overburden the network
                // We'll re-fetch the tree if they generate something, or if they view any reports.
                Dispatch(ActionCreator.FetchReportIntervals(ProjectId, BoreholeId, false));
            }
        }

        private void DownloadGroupedReportIntervalSettings()
        {
            // Grouped settings are fetched per project, so only ProjectId is sent.
            if (CanAddReportInterval)
            {
                Dispatch(ActionCreator.FetchGroupedReportIntervalSettings(ProjectId, false));
            }
        }

        /// <summary>
        /// Takes the navigation parameters; both ids are needed before Start.
        /// </summary>
        public void Init(string projectId, string boreholeId)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public bool CanAddReportInterval
        {
            get { return _canAddReportInterval; }
            set
            {
                if (_canAddReportInterval == value)
                {
                    return;
                }

                _canAddReportInterval = value;
                RaisePropertyChanged(() => CanAddReportInterval);
            }
        }

        public override void Start()
        {
            base.Start();

            // If permission is not known yet these dispatch nothing, and Update restarts them once
            // the store grants it.
            ReportIntervalLoader.Start();
            GroupedReportIntervalSettingsLoader.Start();

            // Every step gets the same project and borehole ids in its bundle; the as-casts give
            // null if the loader returns another type.
            var level = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<LevelSelection_ReportIntervalWizardViewModel>(new MvxBundle(new Dictionary<string, string>()
            {
                { "projectId", ProjectId },
                { "boreholeId", BoreholeId }
            })), null) as LevelSelection_ReportIntervalWizardViewModel;

            var boreholeInterval = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<BoreholeIntervalConfiguration_ReportIntervalWizardViewModel>(new MvxBundle(new Dictionary<string, string>()
            {
                { "projectId", ProjectId },
                { "boreholeId", BoreholeId }
            })), null) as BoreholeIntervalConfiguration_ReportIntervalWizardViewModel;

            var projectInterval = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ProjectIntervalConfiguration_ReportIntervalWizardViewModel>(new MvxBundle(new Dictionary<string, string>()
            {
                { "projectId", ProjectId },
                { "boreholeId", BoreholeId }
            })), null) as ProjectIntervalConfiguration_ReportIntervalWizardViewModel;

            var meta = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<MetaData_ReportIntervalWizardViewModel>(new MvxBundle(new Dictionary<string, string>()
            {
                { "projectId", ProjectId },
                { "boreholeId", BoreholeId }
            })), null) as MetaData_ReportIntervalWizardViewModel;

            var preview =  _viewModelLoader.LoadViewModel(new MvxViewModelRequest<Preview_ReportIntervalWizardViewModel>(new MvxBundle(new Dictionary<string, string>()
            {
                { "projectId", ProjectId },
                { "boreholeId", BoreholeId }
            })), null) as Preview_ReportIntervalWizardViewModel;


            // The default chain is level, borehole interval, metadata, preview; the project
            // interval step stays out of the chain until SetProjectLevel runs.
            level.SetNextStep(boreholeInterval);
            boreholeInterval.SetNextStep(meta);
            meta.SetNextStep(preview);

            // Only the preview step reports completion, and its context is passed to DoneHandler.
            preview.SetDoneCallback(DoneHandler, "DONE");

            // The context holds this view model's own list instances, not copies, so later refills
            // reach every step.
            _reportIntervalContext = new ReportIntervalWizardContext();
            _reportIntervalContext.ReportIntervalModels = ReportIntervals;
            _reportIntervalContext.GroupedReportIntervalSettings = GroupedReportIntervalSettings;
            _reportIntervalContext.Lithologies = Lithologies;

            level.Input(_reportIntervalContext);
            level.IsSelected = true;

            // Switching level relinks the chain and puts the chosen interval step at the other
            // one's index: with [level, borehole, meta, preview], SetProjectLevel finds index 1
            // and puts projectInterval there. If the chosen step is already shown, IndexOf gives
            // -1 and the list stays as it is.
            level.SetBoreholeLevel = () =>
            {
                level.SetNextStep(boreholeInterval);
                boreholeInterval.SetNextStep(meta);

                var intervalLevelIndex = StepsSource.IndexOf(projectInterval);
                if (intervalLevelIndex > -1)
                {
                    StepsSource.Remove(projectInterval);
                    StepsSource.Insert(intervalLevelIndex, boreholeInterval);
                }
            };

            level.SetProjectLevel = () =>
            {
                level.SetNextStep(projectInterval);
                projectInterval.SetNextStep(meta);

                var intervalLevelIndex = StepsSource.IndexOf(boreholeInterval);
                if (intervalLevelIndex > -1)
                {
                    StepsSource.Remove(boreholeInterval);
                    StepsSource.Insert(intervalLevelIndex, projectInterval);
                }
               
            };

            // Clearing first means a repeated Start rebuilds the list instead of adding a second
            // set of steps.
            StepsSource.Clear();
            StepsSource.Add(level);
            StepsSource.Add(boreholeInterval);
            StepsSource.Add(meta);
            StepsSource.Add(preview);
            
            // Going through the setter attaches the first step as a child.
            SelectedStep = level;
        }

        /// <summary>
        /// Keeps the wizard result for StartIntervalUpload and shows the upload panel;
        /// Uploader.Start then runs StartIntervalUpload.
        /// </summary>
        private void DoneHandler(ReportIntervalWizardContext result)
        {
            _result = result;
            ShowIntervalUpload = true;
            Uploader.Start();
        }

        /// <summary>
        /// Set by DoneHandler; it picks the upload message, the error source and the done message.
        /// </summary>
        private ReportIntervalWizardContext _result;

        public void StartIntervalUpload()
        {
            var result = _result;

            // Without a finished wizard result there is nothing to create.
            if (result == null)
            {
                return;
            }

            // A null BoreholeId in the result only changes the message here; the dispatch still
            // sends this view model's ProjectId and BoreholeId.
            if (result.BoreholeId == null)
            {
                Uploader.LoadingMessage = "Creating project report intervals...";
            }
            else
            {
                Uploader.LoadingMessage = "Creating borehole report interval...";
            }

            // Success is cleared before dispatch so an earlier run's success does not show while
            // this one saves; HandleReportUploadStatus sets it again when saving ends without
            // error.
            IntervalCreatedSuccess = false;
            Uploader.IsLoading = true;

            _previousReportIntervalCount = ReportIntervals.Count;
            Dispatch(ActionCreator.CreateReportInterval(ProjectId, BoreholeId, result));

            // Raised by hand because the setter skips notification when the value was already
            // false.
            RaisePropertyChanged(() => IntervalCreatedSuccess);
        }

        private int _previousReportIntervalCount;

        private string _doneMessage;
        private bool _showIntervalUpload;
        private bool _intervalCreatedSuccess;
        private LoaderViewModel _uploader;

        public string DoneMessage
        {
            get { return _doneMessage; }
            set
            {
                if (string.Equals(_doneMessage, value))
                {
                    return;
                }

                _doneMessage = value;
                RaisePropertyChanged(() => DoneMessage);
            }
        }

        public bool ShowIntervalUpload
        {
            get { return _showIntervalUpload; }
            set
            {
                if (_showIntervalUpload == value)
                {
                    return;
                }

                _showIntervalUpload = value;
                RaisePropertyChanged(() => ShowIntervalUpload);
            }
        }

        public bool IntervalCreatedSuccess
        {
            get { return _intervalCreatedSuccess; }
            private set
            {
                if (_intervalCreatedSuccess == value)
                {
                    return;
                }

                _intervalCreatedSuccess = value;
                RaisePropertyChanged(() => IntervalCreatedSuccess);
            }
        }

        public LoaderViewModel Uploader
        {
            get { return _uploader; }
            private set
            {
                if (Equals(_uploader, value))
                {
                    return;
                }

                _uploader = value;
                RaisePropertyChanged(() => Uploader);
            }
        }

        /// <summary>
        /// Runs on each store change; a missing id, borehole or project closes the wizard before
        /// any state is read.
        /// </summary>
        protected override void Update(AppState state)
        {
            if(ProjectId == null || BoreholeId == null)
            {
                Close(this);
                return;
            }

            var boreholeState = state.GetBorehole(ProjectId, BoreholeId);
            var projectState = state.GetProject(ProjectId);

            if(boreholeState == null || projectState == null)
            {
                Close(this);
                return;
            }

            // A missing PermissionSet counts as no permission. Any change of the value restarts
            // both loaders so fetches skipped while it was false are sent now.
            if (CanAddReportInterval != (projectState.PermissionSet?.CanManageIntervalReports ?? false))
            {
                CanAddReportInterval = projectState.PermissionSet?.CanManageIntervalReports ?? false;

                // We downloaded the tree prior to setting this.
                // We need to download it again, because we were denied before we could get a response.
                ReportIntervalLoader.Start();
                GroupedReportIntervalSettingsLoader.Start();
            }

            // Each check passes its own key string; the upload check uses "Upload-" keys for the
            // same two states so it is keyed apart from the list checks.
            if(this.DidChange(boreholeState.ReportIntervalState.ReportIntervalSettings.LastStatusChange("boreholeState.ReportIntervalState.ReportIntervalSettings")))
            {
                HandleReportIntervalSettingsChanged(projectState, boreholeState);
            }

            if (this.DidChange(projectState.ReportIntervalState.GroupedReportIntervalSettings.LastStatusChange("projectState.ReportIntervalState.GroupedReportIntervalSettings")))
            {
                HandleGroupedReportIntervalSettingsChanged(projectState, boreholeState);
            }

            if (this.DidChange(projectState.ReportIntervalState.GroupedReportIntervalSettings.LastStatusChange("Upload-projectState.ReportIntervalState.GroupedReportIntervalSettings"),
                boreholeState.ReportIntervalState.ReportIntervalSettings.LastStatusChange("Upload-boreholeState.ReportIntervalState.ReportIntervalSettings")))
            {
                HandleReportUploadStatus(projectState, boreholeState);
            }
        }

        /// <summary>
        /// Copies the borehole's fetched intervals into ReportIntervals and shows the fetch state
        /// on ReportIntervalLoader.
        /// </summary>
        private void HandleReportIntervalSettingsChanged(ProjectState projectState, BoreholeState boreholeState)
        {
            var update = boreholeState.ReportIntervalState.ReportIntervalSettings;

            ReportIntervalLoader.IsLoading = update.IsFetching();

            if (Uploader.IsLoading && update.IsFetching())
            {
                return;
            }

            // Lists and error text are only touched after the fetch has finished.
            if (ReportIntervalLoader.IsLoading)
            {
                return;
            }

            // Set from the current exception on every finished status, so each fetch overwrites
            // the previous message.
            ReportIntervalLoader.ErrorMessage = update.Exception.NiceMessage();


            // A null Object keeps the old entries; otherwise the list is refilled in place,
            // keeping the instance the wizard context holds.
            if (update.Object != null)
            {
                ReportIntervals.Clear();
                foreach (var o in update.Object)
                {
                    ReportIntervals.Add(o);
                }
            }
            
            // A failed fetch during an upload also stops the upload spinner and shows the same
            // error there.
            if(update.Exception != null && Uploader.IsLoading)
            {
                Uploader.IsLoading = false;

                Uploader.ErrorMessage = update.Exception.NiceMessage();
            }
        }

        /// <summary>
        /// Ends a running upload once neither the project's grouped settings nor the borehole's
        /// settings are saving.
        /// </summary>
        private void HandleReportUploadStatus(ProjectState projectState, BoreholeState boreholeState)
        {
            var pState = projectState.ReportIntervalState.GroupedReportIntervalSettings;
            var bState = boreholeState.ReportIntervalState.ReportIntervalSettings;

            var isSaving = pState.IsSaving() || bState.IsSaving();

            if (Uploader.IsLoading && !isSaving)
            {
                Uploader.IsLoading = false;

                // Project level reads the error from the grouped project settings; any other
                // level, or a null _result, reads the borehole settings.
                var exception = (_result?.Level == ReportIntervalLevel.Project) ? pState.Exception : bState.Exception;

                if (exception != null)
                {
                    Uploader.ErrorMessage = exception.NiceMessage();
                }
                else
                {

                    IntervalCreatedSuccess = true;

                    // Levels other than Project and Borehole leave DoneMessage as it was.
                    switch (_result.Level)
                    {
                        case ReportIntervalLevel.Project:
                            // A non-private selected report is only queued for creation, so the
                            // user is told to wait; a private report, or none selected, counts as
                            // created.
                            if (_result.SelectedExternalReport?.IsPrivate == false)
                            {
                                DoneMessage = "Your project report interval has been sent for creation, please wait while the report intervals are being generated.";
                            }
                            else
                            {
                                DoneMessage = "Your project report intervals has been successfully created.";
                            }
                            break;
                        case ReportIntervalLevel.Borehole:
                            DoneMessage = "Your borehole report interval has been successfully created.";
                            break;
                    }


                    // Raised by hand so views refresh even when the setters skipped equal values.
                    this.RaisePropertyChanged(() => IntervalCreatedSuccess);
                    this.RaisePropertyChanged(() => DoneMessage);
                }
            }
        }

        /// <summary>
        /// Same flow as the borehole handler, but for the project's grouped settings and without
        /// the upload handling.
        /// </summary>
        private void HandleGroupedReportIntervalSettingsChanged(ProjectState projectState, BoreholeState boreholeState)
        {
            var update = projectState.ReportIntervalState.GroupedReportIntervalSettings;

            GroupedReportIntervalSettingsLoader.IsLoading = update.IsFetching();

            if (GroupedReportIntervalSettingsLoader.IsLoading)
            {
                return;
            }

            GroupedReportIntervalSettingsLoader.ErrorMessage = update.Exception.NiceMessage();


            // A null Object keeps the old entries; otherwise the list the wizard context holds is
            // refilled in place.
            if (update.Object != null)
            {
                GroupedReportIntervalSettings.Clear();
                foreach (var o in update.Object)
                {
                    GroupedReportIntervalSettings.Add(o);
                }
            }
        }
    }
}
