/*
 * Summary step that shows what the earlier wizard steps stored in the shared
 * ReportIntervalWizardContext. Most properties read straight from Context, choosing which context
 * field to show by interval level and interval type. Project and borehole names are looked up from
 * application state only on the first Update, so Init must be called before then, and later state
 * changes do not refresh those names.
 */
using System.Collections.Generic;
using System.Globalization;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
    public class Preview_ReportIntervalWizardViewModel : Step<AppState, ReportIntervalWizardContext>
    {
        private string _boreholeId;
        private string _projectId;
        private bool _initialized;

        /// <summary>
        /// Opens only after the context reports the metadata from the previous step as configured.
        /// </summary>
        public override bool CanActivate(ReportIntervalWizardContext result)
        {
            return base.CanActivate(result) && result.IsMetaDataConfigured();
        }
        
        public override string Label { get; } = "Summary";

        public override int Index { get; } = 4;
        
        /// <summary>
        /// Set once by Initialize. No change notification is raised for it, so bindings see it only
        /// when BoreholeName is read.
        /// </summary>
        string _boreholeName;
        
        public Preview_ReportIntervalWizardViewModel(IStore<AppState> store) : base(store)
        {
             
        }
        
        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        /// <summary>
        /// Marks itself initialized before the lookups, so it runs at most once. A project or
        /// borehole that is not found leaves the corresponding name unset.
        /// </summary>
        void Initialize(AppState appState)
        {
            if (_initialized)
                return;
            _initialized = true;
            
            var project = appState.GetProject(_projectId);
            if (project != null)
                ProjectName = project.Name;

            // Without a borehole id, no borehole lookup is made.
            if (_boreholeId != null)
            {
                var borehole = appState.GetBorehole(_projectId, _boreholeId);
                if (borehole != null)
                    _boreholeName = borehole.Name;
            }
        }

        protected override void Update(AppState state)
        {
            Initialize(state);
        }

        string projectName;
        public string ProjectName
        {
            get => projectName;
            set
            {
                if (string.Equals(projectName, value))
                    return;
                
                projectName = value;
                RaisePropertyChanged(() => ProjectName);
            }
        }

        /// <summary>
        /// Uses the context's borehole id, not the one passed to Init, to decide whether to show
        /// "-".
        /// </summary>
        public string BoreholeName => Context.BoreholeId == null ? "-" : _boreholeName;

        public string Name => Context.Name;

        public string Description => Context.Description;
        /// <summary>
        /// Invariant culture, so 2.5 always shows as "2.5" whatever the locale.
        /// </summary>
        public string Interval => Context.Interval?.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Has a value only for the imported-report interval type. At project level it comes from
        /// the external report's display name, and at borehole level from the selected report's
        /// name. Every other case gives null.
        /// </summary>
        public string ReportName
        {
            get
            {
                switch (Context.Level)
                {
                    case ReportIntervalLevel.Project:
                        if (Context.IntervalType != IntervalConfigurationType.ImportedReport)
                        {
                            return null;
                        }
                        return Context.SelectedExternalReport?.DisplayName;
                    case ReportIntervalLevel.Borehole:
                        if (Context.IntervalType != IntervalConfigurationType.ImportedReport)
                        {
                            return null;
                        }
                        return Context.SelectedReport?.Name;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Mirrors ReportName for the lithology interval type. At project level the lithology also
        /// comes from the external report.
        /// </summary>
        public string LithologyName
        {
            get
            {
                switch (Context.Level)
                {
                    case ReportIntervalLevel.Project:
                        if (Context.IntervalType != IntervalConfigurationType.Lithology)
                        {
                            return null;
                        }
                        return Context.SelectedExternalReport?.DisplayName;
                    case ReportIntervalLevel.Borehole:
                        if (Context.IntervalType != IntervalConfigurationType.Lithology)
                        {
                            return null;
                        }
                        return Context.SelectedLithology?.Name;
                    default:
                        return null;
                }
            }
        }

        public string MaxInterval => Context.MaxInterval?.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// A static interval always maps to Interval. At project level, imported and lithology
        /// types read the external report's type, so that report must be set. At borehole level, a
        /// missing selected report falls back to Interval and lithology maps to CoreLog. Any
        /// unmatched case ends at Interval.
        /// </summary>
        public ReportType Type
        {
            get
            {
                switch (Context.Level)
                {
                    case ReportIntervalLevel.Project:
                        switch (Context.IntervalType)
                        {
                            case IntervalConfigurationType.StaticInterval:
                                return ReportType.Interval;
                            case IntervalConfigurationType.ImportedReport:
                                return Context.SelectedExternalReport.ReportType;
                            case IntervalConfigurationType.Lithology:
                                return Context.SelectedExternalReport.ReportType;
                        }
                        break;
                    case ReportIntervalLevel.Borehole:
                        switch (Context.IntervalType)
                        {
                            case IntervalConfigurationType.StaticInterval:
                                return ReportType.Interval;
                            case IntervalConfigurationType.ImportedReport:
                                return Context.SelectedReport?.Type ?? ReportType.Interval;
                            case IntervalConfigurationType.Lithology:
                                return ReportType.CoreLog;
                        }
                        break;
                }

                return ReportType.Interval;
            }
        }

        public ConflictResolutionStrategy ConflictResolution => Context.ConflictResolution;

        /// <summary>
        /// Null here means all system reports, as set by the metadata step.
        /// </summary>
        public List<ReportTypeAssociation> SystemReports => Context.ApplyToSpecificReports;

        /// <summary>
        /// Null here means all boreholes.
        /// </summary>
        public List<BoreholeState> Boreholes => Context.SelectedBoreholes;
    }
}
