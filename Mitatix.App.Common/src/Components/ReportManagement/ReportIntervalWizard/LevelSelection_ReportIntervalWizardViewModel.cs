/*
 * First page of the report interval wizard. It decides whether the interval belongs to the whole
 * project or to one borehole, and whether to reuse an existing grouped interval setting or create
 * a new one with a name and description. Init supplies the ids. Update runs a one-time Initialize
 * that builds display names, mirrors the level already in the context and lists existing settings,
 * then retries that listing until the context provides some. All choices go into the shared
 * ReportIntervalWizardContext, which later steps check in their CanActivate.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;

namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
    /// <summary>
    /// Wizard step with Index 1 that opens for any non-null context.
    /// </summary>
    public class LevelSelection_ReportIntervalWizardViewModel : Step<AppState, ReportIntervalWizardContext>
    {
        /// <summary>
        /// Optional callbacks run after a level has been written to the context, so the owner can
        /// react to the choice.
        /// </summary>
        private Action _setBoreholeLevel;
        private Action _setProjectLevel;
        private string _projectId;
        private string _boreholeId;
        private bool _initialized;
        /// <summary>
        /// True only after at least one existing setting has been listed. An empty result leaves it
        /// false so later updates try again.
        /// </summary>
        private bool _existingIntervalsPopulated;
        private string _projectName;
        private string _boreholeName;
        private bool _isProjectLevel;
        private bool _isBoreholeLevel;
        private bool _useExistingReportInterval;
        private ObservableCollection<GroupedReportIntervalSettingDisplay> _existingReportIntervals = new ObservableCollection<GroupedReportIntervalSettingDisplay>();
        private GroupedReportIntervalSettingDisplay _selectedExistingReportInterval;

        public Action SetBoreholeLevel
        {
            get => _setBoreholeLevel;
            set
            {
                if (Equals(_setBoreholeLevel, value))
                {
                    return;
                }

                _setBoreholeLevel = value;
                RaisePropertyChanged(() => SetBoreholeLevel);
            }
        }

        public Action SetProjectLevel
        {
            get => _setProjectLevel;
            set
            {
                if (Equals(_setProjectLevel, value))
                {
                    return;
                }

                _setProjectLevel = value;
                RaisePropertyChanged(() => SetProjectLevel);
            }
        }

        public override bool CanActivate(ReportIntervalWizardContext result)
        {
            return result != null;
        }

        public override string Label { get; } = "Level";

        public override int Index { get; } = 1;

        public LevelSelection_ReportIntervalWizardViewModel(IStore<AppState> store)
            : base(store)
        {
        }

        /// <summary>
        /// Must run before the first Update, since Initialize looks up the project and borehole by
        /// these ids.
        /// </summary>
        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        /// <summary>
        /// Runs once. A missing project or borehole leaves the matching name null. For a project
        /// called "North", ProjectName becomes "Project - North".
        /// </summary>
        private void Initialize(AppState appState)
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;

            var projectState = appState.GetProject(_projectId);
            if (projectState != null)
            {
                ProjectName = $"Project - {projectState.Name}";
            }
            
            var boreholeState = appState.GetBorehole(_projectId, _boreholeId);
            if (boreholeState != null)
            {
                BoreholeName = $"Borehole - {boreholeState.Name}";
            }

            // The backing fields are set directly, not through IsProjectLevel and IsBoreholeLevel.
            // Going through the setters would run SelectProjectLevel or SelectBoreholeLevel, which
            // rewrite the ids and clear the selected report.
            _isProjectLevel = Context.Level == ReportIntervalLevel.Project;
            _isBoreholeLevel = Context.Level == ReportIntervalLevel.Borehole;

            PopulateExistingReportIntervals();

            // Edge case where the report interval isn't found - probably loading it from the db
            if (!UseExistingReportInterval && Context.SelectedGroupedReportIntervalSettings == null)
            {
                _useExistingReportInterval = false;
                RaisePropertyChanged(() => UseExistingReportInterval);
                RaisePropertyChanged(() => CreateNewReportInterval);
            }
        }

        /// <summary>
        /// Settings may reach the context after the first update, so later updates fill the list
        /// once they are present.
        /// </summary>
        protected override void Update(AppState state)
        {
            Initialize(state);

            if (Context?.GroupedReportIntervalSettings != null && !_existingIntervalsPopulated)
            {
                PopulateExistingReportIntervals();
            }
        }

        /// <summary>
        /// Lists only settings that have a ProjectId: three settings, one without a ProjectId, give
        /// two entries and mark the list as filled. The list is cleared first, so a retry never
        /// duplicates entries.
        /// </summary>
        private void PopulateExistingReportIntervals()
        {
            if (Context?.GroupedReportIntervalSettings == null)
            {
                return;
            }

            if (_existingIntervalsPopulated)
            {
                return;
            }

            ExistingReportIntervals.Clear();

            foreach (var interval in Context.GroupedReportIntervalSettings.Where(x => x.ProjectId != null))
            {
                ExistingReportIntervals.Add(new GroupedReportIntervalSettingDisplay(interval));
            }

            _existingIntervalsPopulated = ExistingReportIntervals.Count > 0;
            RaisePropertyChanged(() => ExistingReportIntervals);
            RaisePropertyChanged(() => HasExistingReportIntervals);
        }

        public string ProjectName
        {
            get => _projectName;
            private set
            {
                if (string.Equals(_projectName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _projectName = value;
                RaisePropertyChanged(() => ProjectName);
            }
        }

        public string BoreholeName
        {
            get => _boreholeName;
            private set
            {
                if (string.Equals(_boreholeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _boreholeName = value;
                RaisePropertyChanged(() => BoreholeName);
            }
        }

        /// <summary>
        /// Setting either level flag true writes that level into the context, while setting it
        /// false only changes the flag. The two flags are separate fields, and neither setter
        /// touches the other.
        /// </summary>
        public bool IsProjectLevel
        {
            get => _isProjectLevel;
            set
            {
                if (_isProjectLevel == value)
                {
                    return;
                }

                _isProjectLevel = value;
                RaisePropertyChanged(() => IsProjectLevel);

                if (_isProjectLevel)
                {
                    SelectProjectLevel();
                }
            }
        }

        public bool IsBoreholeLevel
        {
            get => _isBoreholeLevel;
            set
            {
                if (_isBoreholeLevel == value)
                {
                    return;
                }

                _isBoreholeLevel = value;
                RaisePropertyChanged(() => IsBoreholeLevel);

                if (_isBoreholeLevel)
                {
                    SelectBoreholeLevel();
                }
            }
        }

        /// <summary>
        /// Notifies both this flag and its inverse, CreateNewReportInterval, before and after
        /// updating the context, since both bindings read the same field.
        /// </summary>
        public bool UseExistingReportInterval
        {
            get => _useExistingReportInterval;
            set
            {
                if (_useExistingReportInterval == value)
                {
                    return;
                }

                _useExistingReportInterval = value;
                RaisePropertyChanged(() => CreateNewReportInterval);
                RaisePropertyChanged(() => UseExistingReportInterval);

                UpdateContextFromSelection();
                RaisePropertyChanged(() => UseExistingReportInterval);
                RaisePropertyChanged(() => CreateNewReportInterval);
            }
        }

        /// <summary>
        /// Inverse view of UseExistingReportInterval. It forwards only a real change but always
        /// notifies, so a binding that wrote a redundant value is refreshed.
        /// </summary>
        public bool CreateNewReportInterval
        {
            get => !_useExistingReportInterval;
            set
            {
                if (value != !_useExistingReportInterval)
                {
                    UseExistingReportInterval = !value;
                }

                RaisePropertyChanged(() => CreateNewReportInterval);
            }
        }

        public bool HasExistingReportIntervals => ExistingReportIntervals.Count > 0;

        public ObservableCollection<GroupedReportIntervalSettingDisplay> ExistingReportIntervals
        {
            get => _existingReportIntervals;
            set
            {
                if (Equals(_existingReportIntervals, value))
                {
                    return;
                }

                _existingReportIntervals = value;
                RaisePropertyChanged(() => HasExistingReportIntervals);
                RaisePropertyChanged(() => ExistingReportIntervals);
            }
        }

        /// <summary>
        /// A new selection is re-applied to the context, which only takes effect while
        /// UseExistingReportInterval is true.
        /// </summary>
        public GroupedReportIntervalSettingDisplay SelectedExistingReportInterval
        {
            get => _selectedExistingReportInterval;
            set
            {
                if (_selectedExistingReportInterval == value)
                {
                    return;
                }

                _selectedExistingReportInterval = value;
                RaisePropertyChanged(() => SelectedExistingReportInterval);

                UpdateContextFromSelection();
                RaisePropertyChanged(() => SelectedExistingReportInterval);
            }
        }

        /// <summary>
        /// With the existing option on and a setting chosen, the context takes that setting plus
        /// its name and description, and the Name and Description bindings refresh. With the option
        /// off, only the chosen setting is cleared and the name and description stay. With the
        /// option on but nothing chosen, the context is left as it was.
        /// </summary>
        private void UpdateContextFromSelection()
        {
            if (UseExistingReportInterval && SelectedExistingReportInterval != null)
            {
                Context.SelectedGroupedReportIntervalSettings = SelectedExistingReportInterval.Original;
                Context.Name = SelectedExistingReportInterval.Name;
                Context.Description = SelectedExistingReportInterval.Description;
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => Description);
            }
            else if (!UseExistingReportInterval)
            {
                Context.SelectedGroupedReportIntervalSettings = null;
            }
        }

        /// <summary>
        /// Keeps the project id but clears the borehole id and any imported report picked in the
        /// interval step, then calls the owner's callback if one is set.
        /// </summary>
        private void SelectProjectLevel()
        {
            Context.Level = ReportIntervalLevel.Project;
            Context.ProjectId = _projectId;
            Context.BoreholeId = null;
            Context.SelectedReport = null;
            SetProjectLevel?.Invoke();
        }

        /// <summary>
        /// Sets the three values the interval step's CanActivate needs besides the name: Borehole
        /// level, project id and borehole id.
        /// </summary>
        private void SelectBoreholeLevel()
        {
            Context.Level = ReportIntervalLevel.Borehole;
            Context.ProjectId = _projectId;
            Context.BoreholeId = _boreholeId;
            SetBoreholeLevel?.Invoke();
        }

        /// <summary>
        /// Writes to the context first, then flags names that are blank or shorter than three
        /// characters. "ab" and "   " both set NameError, while "abc" clears it. The interval
        /// step's CanActivate also rejects names under three characters.
        /// </summary>
        public string Name
        {
            get => Context.Name;
            set
            {
                if (string.Equals(Name, value, StringComparison.Ordinal))
                {
                    return;
                }

                Context.Name = value;

                if (string.IsNullOrWhiteSpace(Context.Name) || Context.Name.Length < 3)
                {
                    NameError = true;
                }
                else
                {
                    NameError = false;
                }

                RaisePropertyChanged(() => Name);
            }
        }

        private bool _nameError;

        public bool NameError
        {
            get => _nameError;
            set
            {
                if (_nameError == value)
                {
                    return;
                }

                _nameError = value;
                RaisePropertyChanged(() => NameError);
            }
        }

        /// <summary>
        /// Passes straight through to Context.Description with no validation.
        /// </summary>
        public string Description
        {
            get => Context.Description;
            set
            {
                if (string.Equals(Description, value, StringComparison.Ordinal))
                {
                    return;
                }

                Context.Description = value;
                RaisePropertyChanged(() => Description);
            }
        }
    }
}
