/*
 * Second page of the report interval wizard for borehole-level intervals. It shows project and
 * borehole headers and offers three ways to define the interval: a static interval value, an
 * imported report, or a lithology. Every choice is written straight into the shared
 * ReportIntervalWizardContext instead of being kept here. Init must supply the project and
 * borehole ids before Update does anything. Update then fills the headers once, rebuilds the
 * imported report list when the borehole's reports change, and re-validates. Selection wrappers
 * carry an IsSelected flag for the view, while the context receives the underlying report or
 * lithology object.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Lithology.Logging;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
    /// <summary>
    /// Wizard step with Index 2 that opens only for borehole-level intervals. HasErrors is its
    /// validation output, recomputed by SetErrors after each change that can affect it.
    /// </summary>
    public class BoreholeIntervalConfiguration_ReportIntervalWizardViewModel :
        Step<AppState, ReportIntervalWizardContext>
    {
        #region Internal Members

        private string _projectId;
        private string _boreholeId;
        private string _projectHeader;
        private string _boreholeHeader;
        private bool _canAddReportInterval;
        /// <summary>
        /// Guards Initialize so the headers are built on the first Update that has both ids, and
        /// never again.
        /// </summary>
        private bool _initialized;

        private double? _interval;
        public double? _subInterval;
        private double? _maxInterval;

        #endregion

        #region Initialization

        /// <summary>
        /// Returns true only when the context has a Name of at least three characters, the base
        /// check passes, the level is Borehole and both ids are set. For example, the name "ab" or
        /// a Project level keeps this step closed. The name tests run before base.CanActivate, so a
        /// short or null name never reaches it.
        /// </summary>
        public override bool CanActivate(ReportIntervalWizardContext result)
        {
            if (result.Name == null)
            {
                return false;
            }
            
            if (result.Name.Length < 3)
            {
                return false;
            }

            if (base.CanActivate(result))
            {
                if (result.Level != null &&
                    result.Level.Value == ReportIntervalLevel.Borehole &&
                    result.ProjectId != null &&
                    result.BoreholeId != null)
                {
                    return true;
                }
            }

            return false;
        }

        public override string Label { get; } = "Interval";

        public override int Index { get; } = 2;

        public BoreholeIntervalConfiguration_ReportIntervalWizardViewModel(
            IStore<AppState> store)
            : base(store)
        {
        }

        /// <summary>
        /// Must be called before the store drives Update; otherwise Update returns early and the
        /// step stays empty.
        /// </summary>
        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        #endregion

        #region Borehole Information

        public string ProjectHeader
        {
            get => _projectHeader;
            set
            {
                if (string.Equals(_projectHeader, value, StringComparison.Ordinal))
                {
                    return;
                }

                _projectHeader = value;
                RaisePropertyChanged(() => ProjectHeader);
            }
        }

        public string BoreholeHeader
        {
            get => _boreholeHeader;
            set
            {
                if (string.Equals(_boreholeHeader, value, StringComparison.Ordinal))
                {
                    return;
                }

                _boreholeHeader = value;
                RaisePropertyChanged(() => BoreholeHeader);
            }
        }

        public bool CanAddReportInterval
        {
            get => _canAddReportInterval;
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

        /// <summary>
        /// The flag is set before the lookups, so this body runs at most once. Headers are two
        /// lines: a project named "North" yields "Project", a newline, then "North".
        /// </summary>
        private void Initialize(AppState state)
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            var project = state.GetProject(_projectId);
            ProjectHeader = "Project" + Environment.NewLine + project.Name;
            var borehole = state.GetBorehole(_projectId, _boreholeId);
            BoreholeHeader = "Borehole" + Environment.NewLine + borehole.Name;
        }

        #endregion

        #region Commands & events

        /// <summary>
        /// Imported reports of the current borehole, wrapped for display and rebuilt by
        /// HandleImportedReportsChanged.
        /// </summary>
        public ObservableCollection<ImportedReportDisplayModel> Reports { get; } = new ObservableCollection<ImportedReportDisplayModel>();

        private ObservableCollection<CoreLogStateDisplayModel> _lithologies = new ObservableCollection<CoreLogStateDisplayModel>();

        /// <summary>
        /// Both ids are checked first because Init may not have run yet; only then are the project
        /// and borehole looked up.
        /// </summary>
        protected override void Update(AppState state)
        {
            // Might be null because there is another Step wizard that precedes this one.
            if (_boreholeId == null)
            {
                return;
            }

            if (_projectId == null)
            {
                return;
            }

            Initialize(state);
            var project = state.GetProject(_projectId);
            var boreholeState = state.GetBorehole(_projectId, _boreholeId);

            // Interval lives in the shared Context, not in this view model. It is re-announced on
            // every update so bindings pick up values set on the context elsewhere.
            RaisePropertyChanged(() => Interval);

            // The report list is rebuilt only when DidChange flags a new Reports.ChangedDate under
            // this key. Ordinary updates keep the existing wrappers and their selection state.
            if (DidChange(boreholeState.Reports.ChangedDate, "boreholeState.Reports.ChangedDate"))
            {
                HandleImportedReportsChanged(boreholeState);
            }

            // Recomputed on every update so HasErrors follows the context even when no setter here
            // changed it.
            SetErrors();
        }

        #endregion

        #region Interval Selection

        /// <summary>
        /// Read straight from Context.Level, so it reflects the choice made on the level step; it
        /// raises no notification of its own.
        /// </summary>
        public bool IsBoreholeLevel => Context.Level == ReportIntervalLevel.Borehole;

        /// <summary>
        /// These three flags act like radio buttons over Context.IntervalType. Setting one true
        /// switches the type and re-validates. Setting one false only raises a notification and
        /// leaves the type unchanged, so the type moves only when another option is chosen.
        /// </summary>
        public bool IsStaticInterval
        {
            get => Context.IntervalType == IntervalConfigurationType.StaticInterval;
            set
            {
                if (IsStaticInterval == value)
                {
                    return;
                }

                if (value)
                {
                    Context.IntervalType = IntervalConfigurationType.StaticInterval;
                    SetErrors();
                }

                RaisePropertyChanged(() => IsStaticInterval);
            }
        }

        public bool IsImportedReport
        {
            get => Context.IntervalType == IntervalConfigurationType.ImportedReport;
            set
            {
                if (IsImportedReport == value)
                {
                    return;
                }

                if (value)
                {
                    Context.IntervalType = IntervalConfigurationType.ImportedReport;
                    SetErrors();
                }

                RaisePropertyChanged(() => IsImportedReport);
            }
        }

        public bool IsLithology
        {
            get => Context.IntervalType == IntervalConfigurationType.Lithology;
            set
            {
                if (IsLithology == value)
                {
                    return;
                }

                if (value)
                {
                    Context.IntervalType = IntervalConfigurationType.Lithology;
                    SetErrors();
                }

                RaisePropertyChanged(() => IsLithology);
            }
        }

        /// <summary>
        /// A new value is re-validated before notifying, because a static interval's error state
        /// depends on Context.AlreadyExists. Assigning the same value, including null over null,
        /// does nothing.
        /// </summary>
        public double? Interval
        {
            get => Context.Interval;
            set
            {
                if (Context.Interval == value)
                {
                    return;
                }

                Context.Interval = value;
                SetErrors();
                RaisePropertyChanged(() => Interval);
            }
        }
        public double? SubInterval => Context.Interval;
        public double? MaxInterval => _maxInterval;

        public ObservableCollection<ReportIntervalDisplayModel> ReportIntervals
        {
            get => _reportIntervals;
            set
            {
                if (Equals(_reportIntervals, value))
                {
                    return;
                }

                _reportIntervals = value;
                RaisePropertyChanged(() => ReportIntervals);
            }
        }

        private ImportedReportDisplayModel _selectedReport;
        private ObservableCollection<ReportIntervalDisplayModel> _reportIntervals=new ObservableCollection<ReportIntervalDisplayModel>();
        private bool _hasErrors;

        /// <summary>
        /// Display copy of a report interval setting. HasSpecificIntervals is true only for a
        /// non-null list with at least one entry.
        /// </summary>
        public class ReportIntervalDisplayModel : ReportIntervalSettingDto
        {
            public bool IsExisting { get; set; }

            public bool HasSpecificIntervals => SpecificIntervals != null && SpecificIntervals.Count > 0;
        }

        #region Imported Reports

        /// <summary>
        /// The previous wrapper is unflagged before the new one is stored, so only the current
        /// choice shows as selected. The context receives the wrapped ImportedReport rather than
        /// the wrapper, and null clears it. Whatever the value, the interval type ends up as
        /// ImportedReport, so picking or clearing a report also switches the option and
        /// re-validates.
        /// </summary>
        public ImportedReportDisplayModel SelectedReport
        {
            get => _selectedReport;
            set
            {
                if (_selectedReport == value)
                {
                    return;
                }

                if (_selectedReport != null)
                {
                    _selectedReport.IsSelected = false;
                }

                _selectedReport = value;
                RaisePropertyChanged(() => SelectedReport);

                if (_selectedReport != null)
                {
                    _selectedReport.IsSelected = true;
                    Context.SelectedReport = _selectedReport.Original;
                }
                else
                {
                    Context.SelectedReport = null;
                    _selectedReport = null;
                    RaisePropertyChanged(() => SelectedReport);
                }

                IsImportedReport = true;
            }
        }

        /// <summary>
        /// Display wrapper that copies id, name, both ids and type from an ImportedReport. It keeps
        /// the source in Original so the context gets the store's object, not the wrapper.
        /// </summary>
        public class ImportedReportDisplayModel : ImportedReport, INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// CallerMemberName fills in the calling property's name, so IsSelected raises
            /// "IsSelected".
            /// </summary>
            private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public ImportedReportDisplayModel(ImportedReport original)
            {
                Original = original;
                Id = Original.Id;
                Name = Original.Name;
                BoreholeId = Original.BoreholeId;
                ProjectId = Original.ProjectId;
                Type = Original.Type;
            }

            private bool _isSelected;

            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    if (_isSelected == value)
                    {
                        return;
                    }

                    _isSelected = value;
                    NotifyPropertyChanged();
                }
            }

            public ImportedReport Original { get; }
        }

        /// <summary>
        /// Rebuilds Reports only when the borehole has at least one imported report; a null or
        /// empty list leaves the previous entries in place. Each rebuild creates new wrappers,
        /// whose IsSelected starts false.
        /// </summary>
        private void HandleImportedReportsChanged(BoreholeState boreholeState)
        {
            if (boreholeState.Reports.ImportedReports?.Any() == true)
            {
                Reports.Clear();

                foreach (var report in boreholeState.Reports.ImportedReports)
                {
                    Reports.Add(new ImportedReportDisplayModel(report));
                }
            }
        }

        #endregion

        #region Interval Configuration

        private void HandleReportIntervalChanged()
        {
            ReportIntervals.Clear();

            foreach (var model in Context.ReportIntervalModels)
            {
                AddReportIntervalDisplayModel(model);
            }

            RaisePropertyChanged(() => ReportIntervals);
        }

        private void AddReportIntervalDisplayModel(ReportIntervalSettingDto model)
        {
            var reportInterval = new ReportIntervalDisplayModel
            {
                BoreholeId = model.BoreholeId,
                Interval = model.Interval,
                Name = model.Name,
                Created = model.Created,
                DateModified = model.DateModified,
                Description = model.Description,
                ProjectId = model.ProjectId,
                SpecificIntervals = model.SpecificIntervals,
                _id = model._id
            };

            ReportIntervals.Add(reportInterval);
        }

        #endregion

        #region Errors

        /// <summary>
        /// Only the static interval option can be invalid, and it is flagged when
        /// Context.AlreadyExists() returns true. Imported report, lithology and any other type
        /// always clear HasErrors, whatever is selected.
        /// </summary>
        private void SetErrors()
        {
            switch (Context.IntervalType)
            {
                case IntervalConfigurationType.StaticInterval:
                    HasErrors = Context.AlreadyExists();
                    break;

                default:
                    HasErrors = false;
                    break;
            }
        }

        public bool HasErrors
        {
            get => _hasErrors;
            set
            {
                if (_hasErrors == value)
                {
                    return;
                }

                _hasErrors = value;
                RaisePropertyChanged(() => HasErrors);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Lithology choices for the view; SelectedLithology flags one of these wrappers.
        /// </summary>
        public ObservableCollection<CoreLogStateDisplayModel> Lithologies
        {
            get => _lithologies;
            set
            {
                if (Equals(_lithologies, value))
                {
                    return;
                }

                _lithologies = value;
                RaisePropertyChanged(() => Lithologies);
            }
        }

        private CoreLogStateDisplayModel _selectedLithology;
        /// <summary>
        /// Display wrapper over CoreLogState that copies Id, Name and Description and keeps the
        /// source in Original for the context.
        /// </summary>
        public class CoreLogStateDisplayModel : CoreLogState, INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public CoreLogStateDisplayModel(CoreLogState original)
            {
                Original = original;
                Id = Original.Id;
                Name = Original.Name;
                Description = Original.Description;
            }

            private bool _isSelected;

            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    if (_isSelected == value)
                    {
                        return;
                    }

                    _isSelected = value;
                    NotifyPropertyChanged();
                }
            }

            public CoreLogState Original { get; }
        }

        /// <summary>
        /// Follows the same pattern as SelectedReport. It unflags the old wrapper and flags the new
        /// one, then passes its Original CoreLogState to the context or clears it on null. Finally
        /// it switches the interval type to Lithology.
        /// </summary>
        public CoreLogStateDisplayModel SelectedLithology
        {
            get => _selectedLithology;
            set
            {
                if (_selectedLithology == value)
                {
                    return;
                }

                if (_selectedLithology != null)
                {
                    _selectedLithology.IsSelected = false;
                }

                _selectedLithology = value;
                RaisePropertyChanged(() => SelectedLithology);

                if (_selectedLithology != null)
                {
                    _selectedLithology.IsSelected = true;
                    Context.SelectedLithology = _selectedLithology.Original;
                }
                else
                {
                    Context.SelectedLithology = null;
                    _selectedLithology = null;
                    RaisePropertyChanged(() => SelectedLithology);
                }

                IsLithology = true;
            }
        }
    }
}
