/*
 * Runs the three-step wizard that builds or edits a three-band report: an information step, a
 * settings step and a generation step, which share one ThreeBandReportWizardContext. A parent
 * calls Init with the ids and InitFromParent with the parent report and any saved context. The
 * first Update then loads the step view models, links them in order and opens either the settings
 * step or the information step. Later Updates close the dialog when the ids are missing or the
 * project or borehole is absent from state, and otherwise copy the project's client id. Finishing
 * a step raises Done with the context, cancelling raises Cancel, and both close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings
{
    public class ThreeBandReportWizardDialogViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// Raised with the finished context when the settings or generation step completes, just
        /// before the dialog closes.
        /// </summary>
        public event Action<ThreeBandReportWizardContext> Done;
        public event Action Cancel;

        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IMvxFileStore _fileStore;
        private string _clientId;
        private string _projectId;
        private string _boreholeId;
        private ThreeBandReportInformationViewModel _information;
        private ThreeBandReportSettingsDialogViewModel _settings;
        private ThreeBandReportGenerationDialogViewModel _generation;
        public ObservableCollection<IStep> StepsSource { get; } = new ObservableCollection<IStep>();
        private IStep _selected;
        private ProjectState _latestProjectState;
        /// <summary>
        /// Guards Initialize so the steps are created only on the first Update.
        /// </summary>
        private bool _inialized;

        public ICommand CancelCommand => new MvxCommand(() =>
        {
            Cancel?.Invoke();
            Close(this);
        });

        public string ClientId
        {
            get => _clientId;
            set
            {
                if (string.Equals(_clientId, value, StringComparison.Ordinal)) return;
                _clientId = value;
                RaisePropertyChanged(() => ClientId);
            }
        }

        public string ProjectId
        {
            get => _projectId;
            set
            {
                if (string.Equals(_projectId, value, StringComparison.Ordinal)) return;
                _projectId = value;
                RaisePropertyChanged(() => ProjectId);
            }
        }

        public string BoreholeId
        {
            get => _boreholeId;
            set
            {
                if (string.Equals(_boreholeId, value, StringComparison.Ordinal)) return;
                _boreholeId = value;
                RaisePropertyChanged(() => BoreholeId);
            }
        }

        /// <summary>
        /// Starts as an empty context; InitFromParent replaces it, and the step view models are
        /// handed whichever instance exists when the first Update runs.
        /// </summary>
        private ThreeBandReportWizardContext _result = new ThreeBandReportWizardContext();

        public ThreeBandReportWizardDialogViewModel(IMvxViewModelLoader viewModelLoader, IStore<AppState> store,
            IMvxFileStore fileStore) : base(store)
        {
            _viewModelLoader = viewModelLoader;
            _fileStore = fileStore;
        }

        public IStep SelectedStep
        {
            get => _selected;
            set
            {
                // The old step is removed as a child and announced as null before the new one is
                // added, so the component never holds two steps as children at once.
                if (_selected == value) return;
                if (_selected != null)
                {
                    RemoveChild(_selected);
                    _selected = null;
                    RaisePropertyChanged(nameof(SelectedStep));
                }

                _selected = value;
                RaisePropertyChanged(nameof(SelectedStep));

                if (_selected != null)
                    AddChild(_selected);
                RaisePropertyChanged(() => SelectedStep);
            }
        }

        public void Init(string projectId, string boreholeId)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        private TViewModel GetViewModel<TViewModel>() where TViewModel : class, IMvxViewModel
        {
            // Each step view model is loaded with the current ids in its bundle, so Init must run
            // before the first Update for the steps to see them. A loaded model of another type
            // comes back null.
            var parameters = new MvxBundle(new Dictionary<string, string>
            {
                {"projectId", ProjectId},
                {"boreholeId", BoreholeId}
            }
            );
            return _viewModelLoader.LoadViewModel(new MvxViewModelRequest<TViewModel>(parameters), null) as TViewModel;
        }

        public override void Start()
        {
        }

        private void Initialize(AppState state)
        {
            if (_inialized) return;
            _inialized = true;
            _information = GetViewModel<ThreeBandReportInformationViewModel>();
            _settings = GetViewModel<ThreeBandReportSettingsDialogViewModel>();
            _generation = GetViewModel<ThreeBandReportGenerationDialogViewModel>();
            StepsSource.Clear();
            StepsSource.Add(_information);
            StepsSource.Add(_settings);
            StepsSource.Add(_generation);
            _information.Input(_result);
            _information.SetNextStep(_settings);
            _settings.SetNextStep(_generation);
            _settings.SetDoneCallback(DoneHandler, "DONE");
            _generation.SetDoneCallback(DoneHandler, "DONE");
            // A context that already satisfies the settings step, such as one restored by
            // InitFromParent, skips straight to settings; otherwise the wizard opens on the
            // information step. Only the information step is always given the context here.
            if (_settings.CanActivate(_result))
            {
                _settings.Input(_result);
                _settings.IsSelected = true;
                SelectedStep = _settings;
            }
            else
            {
                _information.IsSelected = true;
                SelectedStep = _information;
            }
        }

        private void DoneHandler(ThreeBandReportWizardContext result)
        {
            Done?.Invoke(result);
            Close(this);
        }

        protected override void Update(AppState state)
        {
            // Initialization runs before the id check, so the steps are created even when this
            // Update then closes the dialog.
            Initialize(state);
            if (ProjectId == null || BoreholeId == null)
            {
                Close(this);
                return;
            }

            var boreholeState = AppStateSelectors.GetBoreholeState(state, BoreholeId);
            _latestProjectState = AppStateSelectors.GetProject(state, ProjectId);

            if (boreholeState == null || _latestProjectState == null)
            {
                Close(this);
                return;
            }

            ClientId = _latestProjectState.ClientId;
        }

        internal void InitFromParent(IThreeBandReportSettingRequirements threeBandReportViewModel,
            ThreeBandReportWizardContext result)
        {            
            if(result != null)
            {
                // A saved context is reused through CloneByReference. Without one, a new context
                // gets defaults: a window size of 15, the palette titled "Munsell Spectrum (Full)"
                // (null if no palette has that title), and a ThreeBand collection with the
                // parent's project and name but no _id.
                _result = result.CloneByReference();
            }
            else
            {
                _result = new ThreeBandReportWizardContext
                {
                    BoreholeId = threeBandReportViewModel.BoreholeId,
                    MovingAverageWindowSize = 15,
                    SelectedColorPalette = ColorPaletteDisplayModel.ColorPalettes.FirstOrDefault(x => x.Title == "Munsell Spectrum (Full)"),
                    ReportDescription = threeBandReportViewModel.ReportDescription,
                    ExternalReportCollection = new ExternalReportCollection
                    {
                        ProjectId = threeBandReportViewModel.ProjectId,
                        DisplayName = threeBandReportViewModel.ReportName,
                        ReportType = ReportType.ThreeBand
                    }
                };
            }
            // In both cases the linkable reports and the three bands come from the parent, and
            // Boundaries is cleared, so CanActivateGeneration stays false until new boundaries are
            // set.
            _result.LinkableDepthReports = threeBandReportViewModel.LinkableDepthReports;
            _result.Red = threeBandReportViewModel.Red;
            _result.Green = threeBandReportViewModel.Green;
            _result.Blue = threeBandReportViewModel.Blue;
            _result.Boundaries = null;
        }
    }
}
