/*
 * Drives the information step of a report import: it gathers whether data goes into an existing
 * report category or a newly named one, plus the name, description and report type, and keeps the
 * shared context's ExternalReportCollection in step with those choices. Update fills the category
 * and collection lists from the app state once the project appears, using the project id stored by
 * Init. Each selection setter funnels into UpdateExternalReportCollection, which resolves or
 * creates the target collection and passes its type to the SelectedReportTypeChanged callback.
 * Leaving the step settles the stored access option, and the download commands route to the
 * exporter by the selected type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.CsvExporters;
using Mitatix.App.Common.UserControls;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
    public partial class ReportInformationViewModel : Step<AppState, ImportReportContext>
    {
        public ReportInformationViewModel(IStore<AppState> store, IExampleExporter exampleExporter) : base(store)
        {
            // Exporter used by both download commands.
            _exampleExporter = exampleExporter;
        }

        /// <summary>
        /// Stamped on every collection this step creates and used as the key for the project and
        /// annotation lookups in Update.
        /// </summary>
        private string _projectId;
        private string _boreholeId;

        /// <summary>
        /// Update looks the project up by this id, so it has to be set before state arrives for the
        /// lists to fill.
        /// </summary>
        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        /// <summary>
        /// On leaving the step, an access choice still Default defaults to Shared only when sharing
        /// is allowed and the collection is not private. Otherwise it defaults to Private.
        /// </summary>
        public override void OnNavigateAway()
        {
            base.OnNavigateAway();
            // Only an untouched Default choice is replaced; an explicit Shared or Private choice
            // is kept as is.
            if (Context.StoredReportAccess == StoredReportAccessOption.Default)
            {
                // Comparing with true and false means only an explicit sharing grant together with
                // an explicitly non-private collection picks Shared.
                if (Context.CanShareReports == true && Context.ExternalReportCollection.IsPrivate == false)
                {
                    Context.StoredReportAccess = StoredReportAccessOption.Shared;
                }
                else
                {
                    Context.StoredReportAccess = StoredReportAccessOption.Private;
                }
            }
        }

        /// <summary>
        /// Switches between adding to a chosen existing category and naming a new one; each change
        /// re-resolves the context collection.
        /// </summary>
        private bool _importIntoExistingReportGroup;
        public bool ImportIntoExistingReportGroup
        {
            get { return _importIntoExistingReportGroup; }
            set
            {
                if (_importIntoExistingReportGroup == value)
                {
                    return;
                }
                _importIntoExistingReportGroup = value;
                // HasReportNameError depends on this flag, so it is re-raised even though the
                // validation text has not changed.
                RaisePropertyChanged(() => HasReportNameError);
                RaisePropertyChanged(() => ImportIntoExistingReportGroup);
                UpdateExternalReportCollection();
            }
        }

        public bool HasReportNameError
        {
            // The duplicate-name warning only shows in new-name mode; in existing-category mode
            // the text is kept but hidden.
            get { return ImportIntoExistingReportGroup == false && string.IsNullOrWhiteSpace(ReportNameValidation) == false; }
        }

        private string reportNameValidation;

        public string ReportNameValidation
        {
            get { return reportNameValidation; }
            set
            {
                // Ordinal equality skips notifications when the same text is set again, for
                // example when ReportName clears it to null repeatedly.
                if (String.Equals(reportNameValidation, value, StringComparison.Ordinal))
                {
                    return;
                }
                reportNameValidation = value;
                RaisePropertyChanged(() => HasReportNameError);
                RaisePropertyChanged(() => ReportNameValidation);
            }
        }

        /// <summary>
        /// Filled by Update: core-log annotation group entries first, then one entry per project
        /// collection.
        /// </summary>
        private ObservableCollection<ExternalReportCollectionDisplay> existingReportCategories = new ObservableCollection<ExternalReportCollectionDisplay>();

        public ObservableCollection<ExternalReportCollectionDisplay> ExistingReportCategories
        {
            get { return existingReportCategories; }
            set
            {
                if (Equals(existingReportCategories, value))
                {
                    return;
                }
                existingReportCategories = value;
                RaisePropertyChanged(() => ExistingReportCategories);
            }
        }

        private ExternalReportCollectionDisplay _selectedExistingReportCategory;
        public ExternalReportCollectionDisplay SelectedExistingReportCategory
        {
            get { return _selectedExistingReportCategory; }
            set
            {
                // A reference check, so assigning a different but equal display object still runs
                // the resolution below.
                if (ReferenceEquals(_selectedExistingReportCategory, value))
                {
                    return;
                }
                _selectedExistingReportCategory = value;
                RaisePropertyChanged(() => SelectedExistingReportCategory);
                // Maps the picked entry back to a project collection by case-insensitive name. A
                // null selection, or a core-log entry with no same-named collection, yields null;
                // in existing-category mode UpdateExternalReportCollection then builds a fresh
                // collection from the entry's name and type.
                ExternalReportCollection collection = GetReportCollectionForName(_selectedExistingReportCategory?.DisplayName);
                SelectedExternalReportCollection = collection;
                UpdateExternalReportCollection();
                RaisePropertyChanged(() => SelectedExistingReportCategory);
            }
        }

        /// <summary>
        /// Project collections with non-null names, appended by Update; all name lookups search
        /// this list.
        /// </summary>
        private ObservableCollection<ExternalReportCollection> externalReportCollections = new ObservableCollection<ExternalReportCollection>();

        public ObservableCollection<ExternalReportCollection> ExternalReportCollections
        {
            get { return externalReportCollections; }
            set
            {
                if (Equals(externalReportCollections, value))
                {
                    return;
                }
                externalReportCollections = value;
                RaisePropertyChanged(() => HasExternalReportCollections);
                RaisePropertyChanged(() => ExternalReportCollections);
            }
        }

        private ExternalReportCollection _selectedExternalReportCollection;
        public ExternalReportCollection SelectedExternalReportCollection
        {
            get { return _selectedExternalReportCollection; }
            set
            {
                if (ReferenceEquals(_selectedExternalReportCollection, value))
                {
                    return;
                }
                _selectedExternalReportCollection = value;
                RaisePropertyChanged(() => SelectedExternalReportCollection);
                // Writes straight through to the shared context, so this selection is the import
                // target even before UpdateExternalReportCollection runs.
                Context.ExternalReportCollection = _selectedExternalReportCollection;
                if (_selectedExternalReportCollection != null)
                {
                    // Pulls the collection's description into the editable field; the
                    // ReportDescription setter then writes the same value back into this
                    // collection. A null selection keeps the previous description text.
                    ReportDescription = _selectedExternalReportCollection.Description;
                }
                // ReportType is an enum, so this test passes whenever the context and its
                // collection exist; a null selection skips the callback.
                if (Context?.ExternalReportCollection?.ReportType != null)
                {
                    SelectedReportTypeChanged?.Invoke(Context.ExternalReportCollection.ReportType);
                }
            }
        }

        public bool HasExternalReportCollections => ExternalReportCollections.Count > 0;

        private bool importIntoNewReportGroup;

        /// <summary>
        /// Read by the ReportName setter to decide whether to check for a duplicate name; setting
        /// it does not re-check the current name.
        /// </summary>
        public bool ImportIntoNewReportGroup
        {
            get { return importIntoNewReportGroup; }
            set
            {
                if (importIntoNewReportGroup == value)
                {
                    return;
                }
                importIntoNewReportGroup = value;
                RaisePropertyChanged(() => ImportIntoNewReportGroup);
            }
        }

        /// <summary>
        /// The core log type is appended by Update only when the project permits annotation.
        /// </summary>
        private List<SelectableReportType> reportTypes = new List<SelectableReportType>
        {
            new SelectableReportType(ReportType.SingleSeriesSelection),
            new SelectableReportType(ReportType.MultiSeriesSelection),
            new SelectableReportType(ReportType.Boundary)
        };

        public List<SelectableReportType> ReportTypes
        {
            get { return reportTypes; }
            private set
            {
                if (Equals(reportTypes, value))
                {
                    return;
                }
                reportTypes = value;
                RaisePropertyChanged(() => ReportTypes);
            }
        }

        private SelectableReportType _selectedReportType;
        private IExampleExporter _exampleExporter;

        public SelectableReportType SelectedReportType
        {
            get { return _selectedReportType; }
            set
            {
                if (Equals(_selectedReportType, value))
                {
                    return;
                }
                _selectedReportType = value;
                // A new command object is built on each read, so re-raising these lets the view
                // rebind; each command reads SelectedReportType when it runs.
                RaisePropertyChanged(() => IsCoreLog);
                RaisePropertyChanged(() => DownloadTemplateCommand);
                RaisePropertyChanged(() => DownloadExampleCommand);
                RaisePropertyChanged(() => SelectedReportType);
                // Clearing the type does not re-resolve the collection, so the previous context
                // collection stays in place.
                if (_selectedReportType != null)
                {
                    UpdateExternalReportCollection();
                }
            }
        }

        /// <summary>
        /// True while the selected type is the core log (lithology) type.
        /// </summary>
        public bool IsCoreLog => SelectedReportType?.ReportType == ReportType.CoreLog;

        /// <summary>
        /// Receives the target collection's report type; invoked from
        /// SelectedExternalReportCollection and at the end of each UpdateExternalReportCollection.
        /// </summary>
        public Action<ReportType> SelectedReportTypeChanged
        {
            get { return _selectedReportTypeChanged; }
            set
            {
                if (Equals(_selectedReportTypeChanged, value))
                {
                    return;
                }
                _selectedReportTypeChanged = value;
                RaisePropertyChanged(() => SelectedReportTypeChanged);
            }
        }

        private string _reportName;
        private string _reportDescription;
        private Action<ReportType> _selectedReportTypeChanged;

        public string ReportName
        {
            get { return _reportName; }
            set
            {
                if (_reportName == value)
                {
                    return;
                }
                _reportName = value;
                RaisePropertyChanged(() => ReportName);
                // Core log clashes are checked against annotation group names, other types against
                // project collection names, both case-insensitively; for example typing "logs"
                // while a collection "Logs" exists sets the warning.
                if (ImportIntoNewReportGroup && NameExists(_reportName))
                {
                    ReportNameValidation = $"Reports category '{value}' already exist, the imported data will add new '{value}' reports or update existing reports.";
                }
                else
                {
                    ReportNameValidation = null;
                }
                // Re-resolved on every name change, so in new-name mode the context collection
                // follows the typed name.
                UpdateExternalReportCollection();
            }
        }

        public string ReportDescription
        {
            get { return _reportDescription; }
            set
            {
                if (_reportDescription == value)
                {
                    return;
                }
                _reportDescription = value;
                RaisePropertyChanged(() => ReportDescription);
                // Description edits go straight into whatever collection the context targets,
                // including an existing project collection.
                if (Context?.ExternalReportCollection != null)
                {
                    Context.ExternalReportCollection.Description = value;
                }
                RaisePropertyChanged(() => ReportDescription);
            }
        }

        /// <summary>
        /// Existing-category mode takes the selected collection, or creates one for a category
        /// entry that has none. New-name mode reuses a project collection whose name matches
        /// ReportName case-insensitively, or else creates one with a new GUID id, the typed name,
        /// the selected type and the typed description. After the fallback below, the context
        /// collection is never null, and the callback, if set, receives its type.
        /// </summary>
        private void UpdateExternalReportCollection()
        {
            if (ImportIntoExistingReportGroup)
            {
                Context.ExternalReportCollection = SelectedExternalReportCollection;
                // Reached by category entries with no matching collection, such as core-log
                // annotation groups whose name no project collection shares.
                if (Context.ExternalReportCollection == null && SelectedExistingReportCategory != null)
                {
                    Context.ExternalReportCollection = new ExternalReportCollection
                    {
                        ProjectId = _projectId,
                        _id = Guid.NewGuid().ToString(),
                        DisplayName = SelectedExistingReportCategory.DisplayName,
                        ReportType = SelectedExistingReportCategory.ReportType,
                        Description = null
                    };
                }
            }
            else
            {
                ExternalReportCollection existing = GetReportCollectionForName(ReportName);
                if (existing != null)
                {
                    // Selecting it also syncs ReportDescription and fires the type callback once
                    // before the final callback below.
                    SelectedExternalReportCollection = existing;
                    Context.ExternalReportCollection = SelectedExternalReportCollection;
                }
                else
                {
                    // Every call builds a new collection with a new id, so changing the name or
                    // type replaces the previous not-yet-saved target; with no type chosen, the
                    // type is None.
                    Context.ExternalReportCollection = new ExternalReportCollection
                    {
                        ProjectId = _projectId,
                        _id = Guid.NewGuid().ToString(),
                        DisplayName = ReportName,
                        ReportType = SelectedReportType?.ReportType ?? ReportType.None,
                        Description = _reportDescription
                    };
                }
            }
            // Reached in existing-category mode with nothing selected; an empty collection keeps
            // later reads of the context, such as in OnNavigateAway, from meeting null.
            if (Context.ExternalReportCollection == null)
            {
                Context.ExternalReportCollection = new ExternalReportCollection();
            }
            SelectedReportTypeChanged?.Invoke(Context.ExternalReportCollection.ReportType);
        }

        private bool NameExists(string name)
        {
            if (IsCoreLog)
            {
                // Core log categories are the annotation group names gathered by Update.
                return _annotationGroupNames.Any(x => x.Equals(name, StringComparison.OrdinalIgnoreCase));
            }
            return GetReportCollectionForName(name) != null;
        }

        private ExternalReportCollection GetReportCollectionForName(string name)
        {
            // The first case-insensitive match wins, and a null name matches nothing. Update drops
            // collections with null names, so the entries it adds never call Equals on a null
            // DisplayName.
            return ExternalReportCollections.FirstOrDefault(x => x.DisplayName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public ICommand DownloadTemplateCommand
        {
            get { return new MvxCommand(DownloadTemplate); }
        }

        private void DownloadTemplate()
        {
            // With no selected type, or any type without a case, such as None, nothing is
            // exported.
            switch (SelectedReportType?.ReportType)
            {
                case ReportType.CoreLog:
                    _exampleExporter.ExportLithologyTemplate();
                    break;
                case ReportType.MultiSeriesSelection:
                    _exampleExporter.ExportStackedSeriesTemplate();
                    break;
                case ReportType.SingleSeriesSelection:
                    _exampleExporter.ExportSingleSeriesTemplate();
                    break;
                case ReportType.Boundary:
                    _exampleExporter.ExportBoundaryReportTemplate();
                    break;
            }
        }

        public ICommand DownloadExampleCommand
        {
            get { return new MvxCommand(DownloadExample); }
        }

        private void DownloadExample()
        {
            // Same mapping as DownloadTemplate, but calling the example exporters; an unmatched or
            // missing type exports nothing.
            switch (SelectedReportType?.ReportType)
            {
                case ReportType.CoreLog:
                    _exampleExporter.ExportLithologyExample();
                    break;
                case ReportType.MultiSeriesSelection:
                    _exampleExporter.ExportStackedSeriesExample();
                    break;
                case ReportType.SingleSeriesSelection:
                    _exampleExporter.ExportSingleSeriesExample();
                    break;
                case ReportType.Boundary:
                    _exampleExporter.ExportBoundaryReportExample();
                    break;
            }
        }

        public override string Label => "Information";
        public override int Index => 1;

        /// <summary>
        /// The step can be activated with any context.
        /// </summary>
        public override bool CanActivate(ImportReportContext result)
        {
            return true;
        }

        /// <summary>
        /// Set once the project is found, and gates the whole body of Update, not just the
        /// permission check.
        /// </summary>
        bool _didCheckCorelogPermission;

        /// <summary>
        /// The body runs once, when the project is first found in the state, so its collections
        /// are appended to the lists only once.
        /// </summary>
        protected override void Update(AppState state)
        {
            if (_didCheckCorelogPermission)
            {
                return;
            }
            // While the project is absent the flag stays unset, so a later Update call can try
            // again.
            ProjectState project = AppStateSelectors.GetProject(state, _projectId);
            
            if (project == null)
            {
               return;
            }
            _didCheckCorelogPermission = true;
            // Collections without a display name are skipped, which the name lookups rely on.
            foreach (ExternalReportCollection externalReportCollection in project.ExternalReportCollections.Where(x => x.DisplayName != null))
            {
                ExternalReportCollections.Add(externalReportCollection);
            }
            if (project.PermissionSet.CanAnnotate)
            {
                ReportTypes.Add(new SelectableReportType(ReportType.CoreLog));
                // ReportTypes is a plain List, so the view is told about the added type
                // explicitly.
                RaisePropertyChanged(() => ReportTypes);
                _didCheckCorelogPermission = true;
                // Annotation group names are loaded only if this project's annotation state is
                // present at this moment; they are not read again later.
                if (state.AnnotationState.ProjectAnnotationStates.ContainsKey(_projectId))
                {
                    ProjectAnnotationState projectAnnotationState = state.AnnotationState.ProjectAnnotationStates[_projectId];
                    _annotationGroupNames.AddRange(projectAnnotationState.AnnotationGroupDefinitions.Select(x => x.Name));
                    foreach (string annotationGroupName in _annotationGroupNames)
                    {
                        // These core-log entries come first in the picker and have no Original
                        // collection.
                        ExistingReportCategories.Add(new ExternalReportCollectionDisplay(annotationGroupName, ReportType.CoreLog));
                    }
                }
            }
            // Each kept project collection gets its own entry after the core-log ones, so a name
            // shared by an annotation group and a collection appears twice.
            foreach (ExternalReportCollection collection in ExternalReportCollections)
            {
                ExistingReportCategories.Add(new ExternalReportCollectionDisplay(collection));
            }
        }

        private List<string> _annotationGroupNames = new List<string>();

        public bool CanShareReports => Context.CanShareReports == true;
    }

    /// <summary>
    /// Entry for the existing-category picker, built either from a bare name and type, as for
    /// core-log annotation groups, or from a project collection whose RGB and cluster flags it
    /// captures at construction.
    /// </summary>
    public class ExternalReportCollectionDisplay
    {
        public ExternalReportCollection Original { get; }
        public string DisplayName { get; }
        public ReportType ReportType { get; }
        public bool IsRgbReport { get; }
        public bool IsClusterReport { get; }

        /// <summary>
        /// Name-only entries have no Original, and both flags are false, IsClusterReport by
        /// default.
        /// </summary>
        public ExternalReportCollectionDisplay(string displayName, ReportType reportType)
        {
            Original = null;
            DisplayName = displayName;
            ReportType = reportType;
            IsRgbReport = false;
        }

        /// <summary>
        /// original is dereferenced at once, so it must be non-null; its flags are read here once
        /// and not refreshed.
        /// </summary>
        public ExternalReportCollectionDisplay(ExternalReportCollection original)
        {
            Original = original;
            DisplayName = original.DisplayName;
            ReportType = original.ReportType;
            IsRgbReport = original.IsRgbReport();
            IsClusterReport = original.IsClusterReport();
        }
    }
}
