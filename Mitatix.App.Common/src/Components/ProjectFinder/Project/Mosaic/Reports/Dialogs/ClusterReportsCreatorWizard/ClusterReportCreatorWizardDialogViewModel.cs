/*
 * Dialog that runs the three-step cluster report wizard (information, settings, summary) over a
 * single shared context object. Init records the project and borehole ids, and InitFromParent may
 * swap in a context supplied by the caller. Both must happen before the first store Update,
 * because that first Update builds the steps from those values and then never runs again. The
 * summary's done callback stores the final context and starts the loader. The loader runs
 * CreateClusterReport, which dispatches the report action. On success it raises OnDone and closes
 * the dialog; on failure it shows the error text and leaves the dialog open.
 */
using System;
using System.Linq;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard
{
    public class ClusterReportCreatorWizardDialogViewModel
        : StepWizard
    {
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IMvxFileStore _fileStore;
        private string _clientId;
        private string _projectId;
        private string _boreholeId;
        /// <summary>
        /// Starts as an empty context. It is replaced by a non-null context from InitFromParent and
        /// later by the result returned from the summary step.
        /// </summary>
        private ClusterReportCreatorWizardContext _context = new ClusterReportCreatorWizardContext();
        /// <summary>
        /// Raised with the finished context only after the report action succeeds, just before the
        /// dialog closes.
        /// </summary>
        public event Action<ClusterReportCreatorWizardContext> OnDone;
        private ClusterReportCreatorInformationStepViewModel _information;
        private ClusterReportCreatorSettingsStepDialogViewModel _settings;
        private ClusterReportCreatorSummaryStepViewModel _summary;

        public ClusterReportCreatorWizardDialogViewModel(IMvxViewModelLoader viewModelLoader, IStore<AppState> store, IMvxFileStore fileStore) : base(store,
            viewModelLoader)
        {
            _viewModelLoader = viewModelLoader;
            _fileStore = fileStore;
            // The loader is handed CreateClusterReport as its work; that work runs when
            // CreateClusterReportCommandHandler calls Start.
            LoaderViewModel = new LoaderViewModel(CreateClusterReport);
        }

        #region Requirements
        
        public string ClientId
        {
            get { return _clientId; }
            set
            {
                // Ordinal comparison; assigning the same id raises no change notification.
                if (string.Equals(_clientId, value, StringComparison.Ordinal)) return;
                _clientId = value;
                RaisePropertyChanged(() => ClientId);
            }
        }

        public string ProjectId
        {
            get { return _projectId; }
            set
            {
                if (string.Equals(_projectId, value, StringComparison.Ordinal)) return;
                _projectId = value;
                RaisePropertyChanged(() => ProjectId);
            }
        }

        public string BoreholeId
        {
            get { return _boreholeId; }
            set
            {
                if (string.Equals(_boreholeId, value, StringComparison.Ordinal)) return;
                _boreholeId = value;
                RaisePropertyChanged(() => BoreholeId);
            }
        }


        #endregion

        public void Init(string projectId, string boreholeId)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            // Copies the borehole id into the current context. A context passed to InitFromParent
            // afterwards does not receive it from here.
            if (_context != null)
            {
                _context.BoreholeId = BoreholeId;
            }
        }

        private ProjectState _latestProjectState;
        /// <summary>
        /// Makes Initialize run only on the first Update; later store changes do not rebuild the
        /// steps.
        /// </summary>
        private bool _inialized;

        private void Initialize(AppState state)
        {
            if (_inialized) return;
            _inialized = true;
            // Each step is created with the current ProjectId and BoreholeId, so Init has to be
            // called before the first Update.
            _information = this.GetViewModel<ClusterReportCreatorInformationStepViewModel>(ProjectId, BoreholeId);
            _settings = this.GetViewModel<ClusterReportCreatorSettingsStepDialogViewModel>(ProjectId, BoreholeId);
            _summary = this.GetViewModel<ClusterReportCreatorSummaryStepViewModel>(ProjectId, BoreholeId);

            // The order of addition matches each step's Index.
            StepsSource.Clear();
            StepsSource.Add(_information);
            StepsSource.Add(_settings);
            StepsSource.Add(_summary);

            // Only the information step is given the context here; settings receives it in the
            // branch below only when the wizard opens directly on it.
            _information.Input(_context);
            _information.SetNextStep(_settings);
            _settings.SetNextStep(_summary);
            // The summary finishes by passing its context to CreateClusterReportCommandHandler,
            // with GENERATE as the action text.
            _summary.SetDoneCallback(CreateClusterReportCommandHandler, "GENERATE");

            // A context from the parent with, say, two boundaries that settings accepts opens on
            // the settings step. A null or empty boundary list opens on the information step.
            if (_settings.CanActivate(_context) && _context.Boundaries?.Any() == true)
            {
                _settings.Input(_context);
                _settings.IsSelected = true;
                SelectedStep = _settings;
            }
            else
            {
                _information.IsSelected = true;
                SelectedStep = _information;
            }
        }

        protected override void Update(AppState state)
        {
            Initialize(state);
        }
        
        public LoaderViewModel LoaderViewModel { get; }

        private void CreateClusterReportCommandHandler(ClusterReportCreatorWizardContext result)
        {
            // Stores the summary's result so CreateClusterReport reads the final context.
            _context = result;
            LoaderViewModel.Start();
        }

        private void CreateClusterReport()
        {
            // Captured locally so the action, its callback and DoneHandler all use the same
            // context even if _context is replaced in the meantime.
            var context = _context;
            var fileStore= Mvx.Resolve<IMvxFileStore>();
            Dispatch(
                new CreateNewBoundaryReportAction(
                    context,
                    fileStore,
                    ClusterReportConstruction.GetConstruction(context),
                    (results, ex) =>
                    {
                        // On failure only the error message is set; IsLoading is left as it is and
                        // the dialog stays open.
                        if (ex != null)
                        {
                            LoaderViewModel.ErrorMessage = ex.NiceMessage();
                            return;
                        }
                        
                        LoaderViewModel.IsLoading = false;
                        DoneHandler(context);
                    }));
        }

        private void DoneHandler(ClusterReportCreatorWizardContext result)
        {
            OnDone?.Invoke(result);
            Close(this);
        }

        /// <summary>
        /// A null context is ignored, keeping the current one.
        /// </summary>
        internal void InitFromParent(ClusterReportCreatorWizardContext context)
        {
            if (context != null)
                _context = context;
        }
    }
}
