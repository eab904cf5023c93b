/*
 * Hosts the two-page boundary report wizard, information then settings, with both pages sharing
 * one context object. Init records the project and borehole, and InitFromParent can supply a
 * prepared context and construction. The first store update builds the pages, chains them and
 * picks the starting page. Finishing the settings page stores the returned context and starts the
 * loader. The loader then runs CreateBoundaryReport, which dispatches the create action and either
 * shows its error or raises OnDone and closes the dialog.
 */
using System.Linq;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.UserControls;
using System;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Actions;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;

using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ReportManagement.Imports;
using Mitatix.App.Common.General;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.Services.CsvExporters;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.BoundaryReportCreatorWizard
{
    public class BoundaryReportCreatorWizardDialogViewModel : StepWizard
    {

        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IMvxFileStore _fileStore;

        /// <summary>
        /// Raised with the finished context after the create action succeeds, just before the
        /// dialog closes.
        /// </summary>
        public event Action<BoundaryReportCreatorWizardContext> OnDone;

        private string _clientId;
        public string ClientId
        {
            get => _clientId;
            set
            {
                if (string.Equals(_clientId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _clientId = value;
                RaisePropertyChanged(PropertyNames.ClientId);
            }
        }

        private string _projectId;
        public string ProjectId
        {
            get => _projectId;
            set
            {
                if (string.Equals(_projectId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _projectId = value;
                RaisePropertyChanged(PropertyNames.ProjectId);
            }
        }

        private string _boreholeId;
        public string BoreholeId
        {
            get => _boreholeId;
            set
            {
                if (string.Equals(_boreholeId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _boreholeId = value;
                RaisePropertyChanged(PropertyNames.BoreholeId);
            }
        }

        private ReportConstruction _construction;
        private BoundaryReportCreatorInformationStepViewModel _information;
        private BoundaryReportCreatorSettingsStepDialogViewModel _settings;
        private ProjectState _latestProjectState;

        /// <summary>
        /// Starts as an empty context; InitFromParent may replace it, and the done callback
        /// replaces it with the settings page's result.
        /// </summary>
        private BoundaryReportCreatorWizardContext _context = new BoundaryReportCreatorWizardContext();

        public BoundaryReportCreatorWizardDialogViewModel(IMvxViewModelLoader viewModelLoader,
            IStore<AppState> store,
            IMvxFileStore fileStore)
            : base(store, viewModelLoader)
        {
            _viewModelLoader = viewModelLoader;
            _fileStore = fileStore;
            LoaderViewModel = new LoaderViewModel(CreateBoundaryReport);
        }

        /// <summary>
        /// Also copies the borehole id into the context, so the id ends up set whether this runs
        /// before or after InitFromParent.
        /// </summary>
        public void Init(string projectId, string boreholeId)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            if (_context != null)
            {
                _context.BoreholeId = BoreholeId;
            }
        }

        private bool _inialized;
        /// <summary>
        /// Runs once, on the first store update; InitFromParent must have run by then for a
        /// prepared context to influence which page opens.
        /// </summary>
        private void Initialize(AppState state)
        {
            if (_inialized)
            {
                return;
            }

            _inialized = true;
            // Both pages receive the project and borehole ids, so Init must come before the first
            // update.
            _information = this.GetViewModel<BoundaryReportCreatorInformationStepViewModel>(ProjectId, BoreholeId);
            _settings = this.GetViewModel<BoundaryReportCreatorSettingsStepDialogViewModel>(ProjectId, BoreholeId);

            StepsSource.Clear();
            StepsSource.Add(_information);
            StepsSource.Add(_settings);

            // Only the information page is given the shared context here; the settings page
            // receives it directly only when the wizard starts on it.
            _information.Input(_context);

            _information.SetNextStep(_settings);

            _settings.SetDoneCallback(CreateBoundaryReportCommandHandler, "DONE");
            // Skips straight to settings when the supplied context already passes its checks and
            // has at least one boundary. An empty or null boundary list falls back to the
            // information page.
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

        /// <summary>
        /// Built in the constructor around CreateBoundaryReport, so starting it runs the report
        /// creation.
        /// </summary>
        public LoaderViewModel LoaderViewModel { get; }
        private void CreateBoundaryReportCommandHandler(BoundaryReportCreatorWizardContext result)
        {
            // The settings page's result replaces the stored context before loading starts, so
            // CreateBoundaryReport uses it.
            _context = result;
            LoaderViewModel.Start();
        }

        private void CreateBoundaryReport()
        {
            var result = _context;
            
            // The file store is resolved from the Mvx container here rather than taken from the
            // constructor field.
            var fileStore = Mvx.Resolve<IMvxFileStore>();
            Dispatch(new CreateNewBoundaryReportAction(result, fileStore, _construction, (results, ex) =>
            {
                // On failure only the error message is set and the dialog stays open. On success
                // loading stops, then OnDone fires and the dialog closes.
                if (ex != null)
                {
                    LoaderViewModel.ErrorMessage = ex.NiceMessage();
                }
                else
                {
                    LoaderViewModel.IsLoading = false;
                    DoneHandler(result);
                }
            }));
        }

        private void DoneHandler(BoundaryReportCreatorWizardContext result)
        {
            OnDone?.Invoke(result);
            Close(this);
        }

        /// <summary>
        /// A null context leaves the current one in place; the construction is stored either way
        /// and passed to the create action.
        /// </summary>
        internal void InitFromParent(BoundaryReportCreatorWizardContext context, ReportConstruction construction)
        {
            if (context != null)
            {
                _context = context; 
                _context.BoreholeId = BoreholeId;
            }

            _construction = construction;
        }
    }
}
