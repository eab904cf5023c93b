/*
 * Drives the first page of the boundary report wizard, where the user names the report group,
 * gives it a description and chooses whether to import into an existing group. On the first store
 * update it loads the project's report collections and seeds the name from the shared context.
 * Every change to the import mode, the selected collection or the name runs
 * UpdateExternalReportCollection. That method decides which collection the context targets: the
 * selected one, an existing one whose name matches, or a newly built Boundary collection. It then
 * flags a type error when the target is not a Boundary collection. Leaving the page copies the
 * description onto that target.
 */
using System.Linq.Expressions;

using System.Collections.ObjectModel;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using MvvmCross.Core.ViewModels;
using System.Collections.Generic;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ReportManagement.Imports;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.CsvExporters;
using Mitatix.App.Common.UserControls;
using System;
using System.Linq;

using IXTADOR.Shared.Services.General.Extensions;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.BoundaryReportCreatorWizard
{
    class BoundaryReportCreatorInformationStepViewModel : Step<AppState, BoundaryReportCreatorWizardContext>
    {
        public override string Label => "Information";

        public override int Index => 1;

        /// <summary>
        /// Filled once by Initialize from the project's collections; NameExists searches only this
        /// list, so name matching depends on Initialize having run.
        /// </summary>
        public ObservableCollection<ExternalReportCollection> ExternalReportCollections { get; } = new ObservableCollection<ExternalReportCollection>();

        /// <summary>
        /// Fixed at Boundary; this page never offers another report type.
        /// </summary>
        public SelectableReportType SelectedReportType { get; } = new SelectableReportType(ReportType.Boundary);

        private List<SelectableReportType> _reportTypes = new List<SelectableReportType>
        {
            new SelectableReportType(ReportType.Boundary)
        };

        /// <summary>
        /// Set by Init; used to look up the project in Initialize and stamped onto every newly
        /// built collection.
        /// </summary>
        private string _projectId;
        private string _boreholeId;

        public BoundaryReportCreatorInformationStepViewModel(IStore<AppState> store, IExampleExporter exampleExporter)
            : base(store)
        {
            _exampleExporter = exampleExporter;
        }

        /// <summary>
        /// Must run before the first store update, because Initialize looks up the project with
        /// _projectId and runs only once.
        /// </summary>
        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        /// <summary>
        /// Toggling refreshes the target collection and re-raises HasReportNameError, because name
        /// errors are hidden while importing into an existing group.
        /// </summary>
        public bool ImportIntoExistingReportGroup
        {
            get => Context.ImportIntoExistingReportGroup;
            set
            {
                if (ImportIntoExistingReportGroup == value)
                {
                    return;
                }
                Context.ImportIntoExistingReportGroup = value;
                UpdateExternalReportCollection();

                RaisePropertyChanged(PropertyNames.HasReportNameError);
                RaisePropertyChanged(PropertyNames.ImportIntoExistingReportGroup);
            }
        }

        /// <summary>
        /// The two import flags are separate booleans in the context;
        /// UpdateExternalReportCollection branches only on ImportIntoExistingReportGroup, so this
        /// flag only triggers a recomputation.
        /// </summary>
        public bool ImportIntoNewReportGroup
        {
            get => Context.ImportIntoNewReportGroup;
            set
            {
                if (ImportIntoNewReportGroup == value)
                {
                    return;
                }
                Context.ImportIntoNewReportGroup = value;
                UpdateExternalReportCollection();

                RaisePropertyChanged(PropertyNames.ImportIntoNewReportGroup);
            }
        }

        public bool HasExternalReportCollections => ExternalReportCollections.Count > 0;

        private ExternalReportCollection _selectedExternalReportCollection;
        private IExampleExporter _exampleExporter;

        /// <summary>
        /// The getter reads the context, but the setter compares against the local field. A null
        /// value is kept locally and not written to the context, so the getter still returns the
        /// previous selection. A non-null value also replaces ReportDescription with that
        /// collection's description.
        /// </summary>
        public ExternalReportCollection SelectedExternalReportCollection
        {
            get => Context.SelectedExternalReportCollection;
            set
            {
                if (_selectedExternalReportCollection == value)
                {
                    return;
                }

                _selectedExternalReportCollection = value;
                RaisePropertyChanged(PropertyNames.SelectedExternalReportCollection);
                if (_selectedExternalReportCollection != null)
                {
                    Context.SelectedExternalReportCollection = _selectedExternalReportCollection;
                    ReportDescription = _selectedExternalReportCollection.Description;
                }

                RaisePropertyChanged(() => SelectedExternalReportCollection);
                // This can re-enter the setter when the name matches a different collection; the
                // second pass stops at the equality check once the selection equals that match.
                UpdateExternalReportCollection();
            }
        }

        private string _reportName;
        /// <summary>
        /// The typed name stays in this field and reaches the context only as the DisplayName of a
        /// newly built collection.
        /// </summary>
        public string ReportName
        {
            get => _reportName;
            set
            {
                if (_reportName == value)
                {
                    return;
                }

                _reportName = value;
                RaisePropertyChanged(PropertyNames.ReportName);
                // The match ignores case, so with an existing group "Zones", typing "zones" gives
                // the already-exists message rather than clearing validation.
                var creationOption = NameExists(_reportName);
                if (string.IsNullOrEmpty(_reportName))
                {
                    ReportNameValidation = "Need to give the report a name";
                }
                else if (creationOption != null)
                {
                    ReportNameValidation = $"Reports category '{value}' already exist, the created data will add new '{value}' reports or update existing reports.";
                }
                else
                { ReportNameValidation = null; }
                // Validation is set before this call so that HasReportNameError, read while
                // building a new collection, reflects the new name.
                UpdateExternalReportCollection();
            }
        }

        public string ReportDescription
        {
            get => Context.ReportDescription;
            set
            {
                if (string.Equals(ReportDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                Context.ReportDescription = value;
                RaisePropertyChanged(() => ReportDescription);
                RaisePropertyChanged(PropertyNames.ReportDescription);
            }
        }

        private string _reportTypeValidation;
        public string ReportTypeValidation
        {
            get => _reportTypeValidation;
            set
            {
                if (string.Equals(_reportTypeValidation, value, StringComparison.Ordinal))
                {
                    return;
                }
                _reportTypeValidation = value;
                RaisePropertyChanged(PropertyNames.HasReportTypeError);
                RaisePropertyChanged(PropertyNames.ReportTypeValidation);
            }
        }

        /// <summary>
        /// Whitespace-only messages count as no error.
        /// </summary>
        public bool HasReportTypeError => !string.IsNullOrWhiteSpace(ReportTypeValidation);

        private string _reportNameValidation;
        public string ReportNameValidation
        {
            get => _reportNameValidation;
            set
            {
                if (string.Equals(_reportNameValidation, value, StringComparison.Ordinal))
                {
                    return;
                }
                _reportNameValidation = value;
                RaisePropertyChanged(PropertyNames.HasReportNameError);
                RaisePropertyChanged(PropertyNames.ReportNameValidation);
            }
        }

        /// <summary>
        /// The name is irrelevant when importing into an existing group, so its error is suppressed
        /// there. In new-group mode both the empty-name and the already-exists messages count.
        /// </summary>
        public bool HasReportNameError => !ImportIntoExistingReportGroup && !string.IsNullOrWhiteSpace(ReportNameValidation);

        /// <summary>
        /// In existing-group mode the target is the current selection, which may be null. Otherwise
        /// a name match is selected and reused. Failing that, a fresh collection with a new GUID is
        /// built, so each edit yields a different id and only the latest stays in the context. Its
        /// DisplayName is null while the name is in error, for example when it is empty.
        /// </summary>
        private void UpdateExternalReportCollection()
        {
            if (ImportIntoExistingReportGroup)
            {
                Context.ExternalReportCollection = SelectedExternalReportCollection;
            }
            else
            {
                var existingCollection = NameExists(ReportName);
                if (existingCollection != null)
                {
                    SelectedExternalReportCollection = existingCollection;
                    Context.ExternalReportCollection = existingCollection;
                }
                else
                {
                    Context.ExternalReportCollection = new ExternalReportCollection
                    {
                        ProjectId = _projectId,
                        _id = Guid.NewGuid().ToString(),
                        DisplayName = HasReportNameError ? null : ReportName,
                        ReportType = ReportType.Boundary
                    };
                }
            }
            // Only a non-Boundary target is an error; a null target clears the message.
            if (Context.ExternalReportCollection != null && Context.ExternalReportCollection.ReportType != ReportType.Boundary)
            {
                ReportTypeValidation = $"Reports category '{Context.ExternalReportCollection.DisplayName}' already exist, but the report type {Context.ExternalReportCollection.ReportType} isn't compatible with RGB Reports.";
            }
            else
            {
                ReportTypeValidation = null;
            }
            // Raised even when the setter saw no change, so bindings refresh after every
            // recomputation.
            RaisePropertyChanged(() => ReportTypeValidation);
            RaisePropertyChanged(() => HasReportTypeError);
        }

        /// <summary>
        /// The first page is always reachable.
        /// </summary>
        public override bool CanActivate(BoundaryReportCreatorWizardContext result)
        {
            return true;
        }

        public override void OnNavigateAway()
        {
            base.OnNavigateAway();
            // This assumes a collection was already set by UpdateExternalReportCollection; if it
            // is still null, the description is not stored.
            if (Context.ExternalReportCollection != null)
            {
                Context.ExternalReportCollection.Description = ReportDescription;
            }
        }

        public override void OnResume()
        {
                base.OnResume();
        }

        /// <summary>
        /// The flag is set before the project lookup, so a project missing on the first update is
        /// not retried on later updates.
        /// </summary>
        private bool _initialized;
        private void Initialize(AppState state)
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            var project = AppStateSelectors.GetProject(state, _projectId);
            if (project == null)
            {
                return;
            }

            foreach (var rm in project.ExternalReportCollections)
            {
                ExternalReportCollections.Add(rm);
            }

            // Goes through the ReportName setter, so validation and target resolution run against
            // the collections just loaded; it must stay after the loop.
            ReportName = Context.ReportName;
        }

        protected override void Update(AppState state)
        {
            Initialize(state);
        }

        /// <summary>
        /// Holds the single Boundary entry from its initializer; the private setter raises a change
        /// only for a different list instance.
        /// </summary>
        public List<SelectableReportType> ReportTypes
        {
            get => _reportTypes;
            private set
            {
                if (Equals(_reportTypes, value))
                {
                    return;
                }
                _reportTypes = value;
                RaisePropertyChanged(PropertyNames.ReportTypes);
            }
        }
        /// <summary>
        /// Returns the first collection whose DisplayName equals the name ignoring case, or null
        /// when none matches.
        /// </summary>
        private ExternalReportCollection NameExists(string name)
        {
            var retVal = ExternalReportCollections.FirstOrDefault(x => x.DisplayName.Equals(name, StringComparison.OrdinalIgnoreCase));
            return retVal;
        }
    }
}
