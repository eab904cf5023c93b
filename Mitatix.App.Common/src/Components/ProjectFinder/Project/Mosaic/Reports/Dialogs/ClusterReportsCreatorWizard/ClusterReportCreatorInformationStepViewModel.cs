/*
 * A wizard step that collects the name, description and target collection for a clustered core log
 * report group. Two toggles choose between an existing external report collection and a new one.
 * The name, the selection and the toggles all feed UpdateExternalReportCollection, which writes
 * the chosen or newly built collection into the shared wizard Context and sets a report type
 * validation message. The project's existing collections are read from the store state on the
 * first Update, so Init must set the project id before that. The description is copied onto the
 * Context collection when the user leaves the step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Components.ReportManagement.Imports;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.CsvExporters;
using Mitatix.App.Common.UserControls;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard
{
    /// <summary>
    /// Most of its state lives in the wizard Context shared with the other steps, so values survive
    /// moving between steps.
    /// </summary>
    internal class ClusterReportCreatorInformationStepViewModel:Step<AppState, ClusterReportCreatorWizardContext>
    {
        private string _projectId;
        private string _boreholeId;
        /// <summary>
        /// Holds the single report type offered by this wizard.
        /// </summary>
        private List<SelectableReportType> _reportTypes = new List<SelectableReportType> {new SelectableReportType(ReportType.ClusteredCoreLog)};
        public override string Label => "Information";
        public override int Index => 1;
        public ObservableCollection<ExternalReportCollection> ExternalReportCollections { get; }
            = new ObservableCollection<ExternalReportCollection>();

        public SelectableReportType SelectedReportType { get; }
            = new SelectableReportType(ReportType.ClusteredCoreLog);

        private IExampleExporter _exampleExporter;

        /// <summary>
        /// The exporter is stored but is not read anywhere in this class.
        /// </summary>
        public ClusterReportCreatorInformationStepViewModel(IStore<AppState> store, IExampleExporter exampleExporter) : base(store)
        {
            _exampleExporter = exampleExporter;
        }

        /// <summary>
        /// Must run before the first Update, because Initialize looks up the project by _projectId.
        /// </summary>
        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        public bool ImportIntoExistingReportGroup
        {
            get { return Context.ImportIntoExistingReportGroup; }
            set
            {
                // The early return stops a repeated set from rebuilding the Context collection.
                if (ImportIntoExistingReportGroup == value) return;
                Context.ImportIntoExistingReportGroup = value;
                UpdateExternalReportCollection();
                // HasReportNameError depends on this flag, so its binding has to be refreshed when
                // the flag changes.
                RaisePropertyChanged(() => HasReportNameError);
                RaisePropertyChanged(() => ImportIntoExistingReportGroup);
            }
        }

        public bool ImportIntoNewReportGroup
        {
            get { return Context.ImportIntoNewReportGroup; }
            set
            {
                if (ImportIntoNewReportGroup == value) return;
                Context.ImportIntoNewReportGroup = value;
                UpdateExternalReportCollection();
                RaisePropertyChanged(() => ImportIntoNewReportGroup);
            }
        }

        public bool HasExternalReportCollections => ExternalReportCollections.Count > 0;

        /// <summary>
        /// The getter reads Context, while the setter compares against the private field.
        /// </summary>
        public ExternalReportCollection SelectedExternalReportCollection
        {
            get { return Context.SelectedExternalReportCollection; }
            set
            {
                if (ReferenceEquals(_selectedExternalReportCollection, value)) return;
                _selectedExternalReportCollection = value;
                RaisePropertyChanged(() => SelectedExternalReportCollection);
                // A null selection leaves Context's selection and the description unchanged.
                if (_selectedExternalReportCollection != null)
                {
                    Context.SelectedExternalReportCollection = _selectedExternalReportCollection;
                    ReportDescription = _selectedExternalReportCollection.Description;
                }
                RaisePropertyChanged(() => SelectedExternalReportCollection);
                UpdateExternalReportCollection();

            }
        }

        private ExternalReportCollection _selectedExternalReportCollection;
        private string _reportName;

        public string ReportName
        {
            get { return _reportName; }
            set
            {
                if (_reportName == value) return;
                _reportName = value;
                RaisePropertyChanged(() => ReportName);
                // The lookup ignores case, so typing "core" finds an existing collection named
                // "Core".
                var name = NameExists(_reportName);
                if (string.IsNullOrEmpty(_reportName))
                {
                    ReportNameValidation = "Need to give the report a name";
                }
                else if (name != null)
                {
                    // This message is a warning rather than a block: data is added to or updates
                    // the matching collection.
                    ReportNameValidation = $"Reports category '{value}' already exist, the created data will add new '{value}' reports or update existing reports.";
                }
                else
                {
                    ReportNameValidation = null;
                }
                // Runs after the validation message is set, because the new-collection branch
                // reads HasReportNameError.
                UpdateExternalReportCollection();
            }
        }

        /// <summary>
        /// Stored only in Context; OnNavigateAway later copies it onto the Context collection.
        /// </summary>
        public string ReportDescription
        {
            get
            {
                return Context.ReportDescription;
            }
            set
            {
                if(String.Equals(ReportDescription, value, StringComparison.Ordinal))return;
                Context.ReportDescription = value;
                RaisePropertyChanged(() => ReportDescription);
                RaisePropertyChanged(() => ReportDescription);
            }
        }

        private string _reportTypeValidation;

        public string ReportTypeValidation
        {
            get { return _reportTypeValidation; }
            set
            {
                if (String.Equals(_reportTypeValidation, value, StringComparison.Ordinal)) return;
                _reportTypeValidation = value;
                RaisePropertyChanged(() => HasReportTypeError);
                RaisePropertyChanged(() => ReportTypeValidation);
            }
        }

        public Boolean HasReportTypeError => !string.IsNullOrWhiteSpace(ReportTypeValidation);

        private string _reportNameValidation;

        public string ReportNameValidation
        {
            get { return _reportNameValidation; }
            set
            {
                if (String.Equals(_reportNameValidation, value, StringComparison.Ordinal)) return;
                _reportNameValidation = value;
                RaisePropertyChanged(() => HasReportNameError);
                RaisePropertyChanged(() => ReportNameValidation);
            }
        }

        /// <summary>
        /// Name errors are hidden when importing into an existing group, since no name is typed in
        /// that mode.
        /// </summary>
        public Boolean HasReportNameError => ImportIntoExistingReportGroup == false && !string.IsNullOrWhiteSpace(ReportNameValidation);

        /// <summary>
        /// Works out which collection the import targets and checks that its type is compatible.
        /// </summary>
        private void UpdateExternalReportCollection()
        {
            if (ImportIntoExistingReportGroup)
            {
                Context.ExternalReportCollection = SelectedExternalReportCollection;
            }
            else
            {
                // Even in new-group mode, a name that matches an existing collection reuses that
                // collection.
                var reportName = NameExists(ReportName);
                if (reportName != null)
                {
                    // This setter calls back into this method. On the second pass the lookup
                    // returns the same reference, so the setter returns early and the recursion
                    // stops.
                    SelectedExternalReportCollection = reportName;
                    Context.ExternalReportCollection = reportName;
                }
                else
                {
                    // Each call builds a collection with a fresh GUID, so the id changes on every
                    // edit until the step is left.
                    Context.ExternalReportCollection = new ExternalReportCollection
                    {
                        ProjectId = _projectId,
                        _id = Guid.NewGuid().ToString(),
                        DisplayName = HasReportNameError ? null : ReportName,
                        ReportType = ReportType.ClusteredCoreLog
                    };
                }
            }
            // An existing collection of another type, for example one found by name, gets a type
            // error. A new collection always has the right type, so it clears the error.
            if (Context.ExternalReportCollection != null && Context.ExternalReportCollection.ReportType != ReportType.ClusteredCoreLog)
            {
                ReportTypeValidation = $"Reports category '{Context.ExternalReportCollection.DisplayName}' already exist, but the report type {Context.ExternalReportCollection.ReportType} isn't compatible with RGB Reports.";
            }
            else
            {
                ReportTypeValidation = null;
            }

            RaisePropertyChanged(() => ReportTypeValidation);
            RaisePropertyChanged(() => HasReportTypeError);
        }

        /// <summary>
        /// This step can always be activated.
        /// </summary>
        public override bool CanActivate(ClusterReportCreatorWizardContext result)
        {
            return true;
        }

        public override void OnNavigateAway()
        {
            base.OnNavigateAway();
            // The description is applied only here, so a collection rebuilt after leaving the step
            // loses it until the user leaves again.
            if (Context.ExternalReportCollection != null)
                Context.ExternalReportCollection.Description = ReportDescription;
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        private Boolean _initialized = false;

        private void Initialize(AppState state)
        {
            if (_initialized) return;
            // The flag is set before the project lookup, so a missing project is not looked up
            // again on later updates.
            _initialized = true;
            var projectState = state.GetProject(_projectId);
            if (projectState == null) return;

            foreach (var reportCollection in projectState.ExternalReportCollections)
            {
                ExternalReportCollections.Add(reportCollection);
            }

            // Setting the name runs its validation and UpdateExternalReportCollection, which
            // restores a name chosen earlier in the wizard.
            ReportName = Context.ExternalReportCollection?.DisplayName;
        }

        /// <summary>
        /// Each store update only triggers the one-time initialization.
        /// </summary>
        protected override void Update(AppState state)
        {
            Initialize(state);
        }

        public List<SelectableReportType> ReportTypes
        {
            get { return _reportTypes; }
            private set
            {
                // Compares references, so only assigning another list instance raises the change.
                if (Equals(_reportTypes, value)) return;
                _reportTypes = value;
                RaisePropertyChanged(() => ReportTypes);
            }
        }

        private ExternalReportCollection NameExists(string name)
        {
            // Collections with a null DisplayName are filtered out first so Equals is never called
            // on null. If several names match, the first in list order wins, and a null name
            // matches nothing.
            return ExternalReportCollections.Where(x=>x.DisplayName != null).FirstOrDefault(x => x.DisplayName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
