/*
 * Runs the first step (index 1) of the three-band (RGB) report wizard, collecting the report name,
 * its description and the target report group. On the first Update it loads the project's named
 * report collections, RGB-compatible ones first, and restores the selection and name from the
 * context. The two import-mode toggles, the selected group and the name all funnel into
 * UpdateExternalReportCollection. That method picks the collection the context will target: the
 * chosen group, a group matching the name, or a new ThreeBand collection. It then recomputes the
 * type and construction messages. The description lives on the context and is copied onto the
 * target collection when the user leaves the step.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings;
using Mitatix.App.Common.Components.ReportManagement.Imports;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.CsvExporters;
using Mitatix.App.Common.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings
{
	public class ThreeBandReportInformationViewModel : Step<AppState, ThreeBandReportWizardContext>
    {
        /// <summary>
        /// Set by Init. Initialize reads _projectId only once, and the same id is stamped onto any
        /// new collection.
        /// </summary>
        private string _projectId, _boreholeId;
        private SelectableReportType _selectedReportType;
        private IExampleExporter _exampleExporter;
        private ThreeBandDisplayExternalReportCollection _selectedExternalReportCollection;
        public override string Label => "Information";
        public override int Index => 1;
        /// <summary>
        /// Filled once by Initialize and also searched by NameExists for name matches.
        /// </summary>
        public ObservableCollection<ThreeBandDisplayExternalReportCollection> ExternalReportCollections { get; } = new ObservableCollection<ThreeBandDisplayExternalReportCollection>();
        public SelectableReportType SelectedReportType { get; } = new SelectableReportType(ReportType.ThreeBand);

	    public ThreeBandReportInformationViewModel(IStore<AppState> store, IExampleExporter exampleExporter) : base(store)
        {
            _exampleExporter = exampleExporter;
        }

        /// <summary>
        /// Initialize runs a single time and reads _projectId, so ids supplied after the first
        /// Update don't reload the collection list.
        /// </summary>
        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        public bool ImportIntoExistingReportGroup
        {
            get => Context.ImportIntoExistingReportGroup;
            // Changing mode clears the context's DidAssignConstructionToRGB flag and recomputes
            // the target. HasReportNameError is re-raised because it is suppressed in
            // existing-group mode.
            set
            {
                if (ImportIntoExistingReportGroup == value)
                {
                    return;
                }

                Context.ImportIntoExistingReportGroup = value;
                Context.DidAssignConstructionToRGB = false;
                UpdateExternalReportCollection();

                RaisePropertyChanged(() => HasReportNameError);

                RaisePropertyChanged(() => ImportIntoExistingReportGroup);
            }
        }

        public bool ImportIntoNewReportGroup
        {
            get { return Context.ImportIntoNewReportGroup; }
            // Same reset and recompute as the existing-group toggle, without the name-error
            // refresh.
            set
            {
                if (ImportIntoNewReportGroup == value)
                {
                    return;
                }

                Context.ImportIntoNewReportGroup = value;
                Context.DidAssignConstructionToRGB = false;
                UpdateExternalReportCollection();

                RaisePropertyChanged(() => ImportIntoNewReportGroup);
            }
        }


        public bool HasExternalReportCollections => ExternalReportCollections.Count > 0;
        public ThreeBandDisplayExternalReportCollection SelectedExternalReportCollection
        {
            get { return _selectedExternalReportCollection; }
            // UpdateExternalReportCollection can set this property again in new-group mode, so the
            // equality guard stops the nested call from recursing. Example: choosing group A while
            // the name matches group B stores B, and the rest of this setter then copies B's
            // description.
            set
            {
                if (_selectedExternalReportCollection == value)
                {
                    return;
                }

                _selectedExternalReportCollection = value;
                RaisePropertyChanged(() => SelectedExternalReportCollection);
                UpdateExternalReportCollection();
                if (_selectedExternalReportCollection != null)
                {
                    // The context holds the underlying collection, not the display wrapper. The
                    // description goes through its setter, so the context's description is
                    // overwritten too.
                    Context.SelectedExternalReportCollection = _selectedExternalReportCollection.Original;
                    ReportDescription = _selectedExternalReportCollection.Description;
                    Context.DidAssignConstructionToRGB = false;
                }

                RaisePropertyChanged(() => SelectedExternalReportCollection);
            }
        }

        private string _reportName;
        public string ReportName
        {
            get { return _reportName; }
            // Validation runs after the new name is stored. Example: "minerals" when a group
            // "Minerals" exists produces the add-or-update warning, since the match ignores case;
            // an empty name produces the required-name message.
            set
            {
                if (_reportName == value)
                {
                    return;
                }

                _reportName = value;
                RaisePropertyChanged(() => ReportName);

                var existingReport = NameExists(_reportName);

                if (string.IsNullOrEmpty(_reportName))
                {
                    ReportNameValidation = "Need to give the report a name";
                }
                else if (existingReport != null)
                {
                    ReportNameValidation = $"Reports category '{value}' already exist, the created data will add new '{value}' reports or update existing reports.";
                }
                else
                {
                    ReportNameValidation = null;
                }

                UpdateExternalReportCollection();
            }
        }

        public string ReportDescription
        {
            get { return Context.ReportDescription; }
            // Backed by the context rather than a field. The ordinal comparison treats a change in
            // letter case as a real change.
            set
            {
                if (string.Equals(ReportDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                if (string.Equals(_reportTypeValidation, value, StringComparison.Ordinal))
                {
                    return;
                }

                _reportTypeValidation = value;
                RaisePropertyChanged(() => HasReportTypeError);
                RaisePropertyChanged(() => ReportTypeValidation);
            }
        }

        public bool HasReportTypeError => !string.IsNullOrWhiteSpace(ReportTypeValidation);

        private string _reportNameValidation;
        public string ReportNameValidation
        {
            get { return _reportNameValidation; }
            set
            {
                if (string.Equals(_reportNameValidation, value, StringComparison.Ordinal))
                {
                    return;
                }

                _reportNameValidation = value;
                RaisePropertyChanged(() => HasReportNameError);
                RaisePropertyChanged(() => ReportNameValidation);
            }
        }

        /// <summary>
        /// In existing-group mode the name isn't used to choose the target, so its message is
        /// hidden.
        /// </summary>
        public bool HasReportNameError => !ImportIntoExistingReportGroup && !string.IsNullOrWhiteSpace(ReportNameValidation);


        private string _reportConstructionValidation;
        public string ReportConstructionValidation
        {
            get { return _reportConstructionValidation; }
            set
            {
                if (string.Equals(_reportConstructionValidation, value, StringComparison.Ordinal))
                {
                    return;
                }

                _reportConstructionValidation = value;
                RaisePropertyChanged(() => HasReportConstructionError);
                RaisePropertyChanged(() => ReportConstructionValidation);
            }
        }

        public bool HasReportConstructionError => !string.IsNullOrWhiteSpace(ReportConstructionValidation);

        /// <summary>
        /// In existing-group mode the target is the selected group, or null if none. Otherwise a
        /// name match selects and targets that group, and with no match a new ThreeBand collection
        /// gets a fresh GUID on every call. Its DisplayName is null while the name has an error,
        /// e.g. an empty name.
        /// </summary>
        private void UpdateExternalReportCollection()
        {
            if (ImportIntoExistingReportGroup)
            {
                Context.ExternalReportCollection = SelectedExternalReportCollection?.Original;
            }
            else
            {
                var existingReport = NameExists(ReportName);

                if (existingReport != null)
                {
                    SelectedExternalReportCollection = existingReport;
                    Context.ExternalReportCollection = existingReport?.Original;
                }
                else
                {
                    Context.ExternalReportCollection =
                    new ExternalReportCollection
                    {
                        ProjectId = _projectId,
                        _id = Guid.NewGuid().ToString(),
                        DisplayName = HasReportNameError ? null : ReportName,
                        ReportType = IXTADOR.Shared.Services.Report.ReportType.ThreeBand
                    };
                }
            }

            // Only an existing group can have a non-ThreeBand type here, since new collections are
            // always created as ThreeBand.
            if (Context.ExternalReportCollection != null && Context.ExternalReportCollection.ReportType != IXTADOR.Shared.Services.Report.ReportType.ThreeBand)
            {
                ReportTypeValidation = $"Reports category '{_selectedExternalReportCollection.DisplayName}' already exist, but the report type {_selectedExternalReportCollection.ReportType} isn't compatible with RGB Reports.";
            }
            else
            {
                ReportTypeValidation = null;
            }

            // A missing, private or RGB-ready target passes. Example: a public group that isn't an
            // RGB report gets the incompatibility message.
            if (Context.ExternalReportCollection == null ||
                (Context.ExternalReportCollection?.IsPrivate ?? false) ||
                Context.ExternalReportCollection?.IsRgbReport() == true)
            {
                ReportConstructionValidation = null;
            }
            else
            {
                ReportConstructionValidation = $"The selected report category '{Context.ExternalReportCollection.DisplayName}' is not compatible with RGB Reports.";
            }

            this.RaisePropertyChanged(() => ReportTypeValidation);
            this.RaisePropertyChanged(() => HasReportTypeError);
            this.RaisePropertyChanged(() => ReportConstructionValidation);
            this.RaisePropertyChanged(() => HasReportConstructionError);
        }


        /// <summary>
        /// This step can always be opened.
        /// </summary>
        public override bool CanActivate(ThreeBandReportWizardContext result)
        {
            return true;
        }

        public override void OnNavigateAway()
        {
            base.OnNavigateAway();

            // ExternalReportCollection is normally set by UpdateExternalReportCollection,
            // but is null in existing-group mode when no group is selected.
            if (Context.ExternalReportCollection != null)
            {
                Context.ExternalReportCollection.Description = ReportDescription;
            }
        }


	    public override void OnResume()
        {
            base.OnResume();
        }

        private bool _initialized = false;
        /// <summary>
        /// The flag is set before the project lookup, so a missing project leaves the list empty
        /// with no retry on later updates.
        /// </summary>
        private void Initialize(AppState state)
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;

            var project = state.GetProject(_projectId);
            if (project == null)
            {
                return;
            }

            var externalCollections = new List<ThreeBandDisplayExternalReportCollection>();

            // Collections without a display name are skipped, which also keeps NameExists from
            // calling Equals on a null DisplayName.
            foreach (var reportCollection in project.ExternalReportCollections.Where(x => x.DisplayName != null))
            {
                externalCollections.Add(new ThreeBandDisplayExternalReportCollection(reportCollection));
            }

            ExternalReportCollections.Clear();
            // Two passes put RGB groups first, each pass sorted by name; e.g. RGB "Zeta" and
            // non-RGB "Alpha" end up in the order Zeta, Alpha.
            foreach (var reportCollection in externalCollections.Where(x => x.IsRgbReport).OrderBy(x => x.DisplayName))
            {
                ExternalReportCollections.Add(reportCollection);
            }
            foreach (var reportCollection in externalCollections.Where(x => !x.IsRgbReport).OrderBy(x => x.DisplayName))
            {
                ExternalReportCollections.Add(reportCollection);
            }

            // The backing field is set directly so restoring the selection doesn't overwrite the
            // context's description or recompute the target. The ReportName setter then runs
            // validation, unless the stored name equals the current one, as when both are null.
            _selectedExternalReportCollection = ExternalReportCollections
                .FirstOrDefault(x => x.Original._id == Context.SelectedExternalReportCollection?._id);
            ReportName = Context.ReportName;
        }

        protected override void Update(AppState state)
        {
            Initialize(state);
        }

        /// <summary>
        /// Holds just the ThreeBand type.
        /// </summary>
        private List<SelectableReportType> _reportTypes = new List<SelectableReportType>()
        {
            new SelectableReportType(ReportType.ThreeBand),
        };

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
                RaisePropertyChanged(() => ReportTypes);
            }
        }

        private ThreeBandDisplayExternalReportCollection NameExists(string name)
        {
            // Case-insensitive match that returns the first hit in display order, or null when no
            // collection has the name.
            return ExternalReportCollections.FirstOrDefault(x => x.DisplayName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
