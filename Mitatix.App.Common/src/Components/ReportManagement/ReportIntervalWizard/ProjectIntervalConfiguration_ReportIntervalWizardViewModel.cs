/*
 * View model for the project-level step of a report interval wizard, which chooses where the
 * intervals come from: a static interval value, or a shared or private grout report or core-log
 * lithology. Update is the entry point and does nothing until Init has supplied a project id. When
 * it runs, it builds the header once, rebuilds the four report lists when the project's
 * share-status date changes, and pre-fills from a selected existing grouped setting once per
 * resume. It then rebuilds the interval rows and recomputes errors. The lists are rebuilt before
 * pre-filling so that name lookups can find their match, and all choices are written into the
 * shared wizard Context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
	public class ProjectIntervalConfiguration_ReportIntervalWizardViewModel : Step<AppState, ReportIntervalWizardContext>
	{
		/// <summary>
		/// A row for one existing interval setting; HasSpecificIntervals is false both for a null
		/// list and for an empty one.
		/// </summary>
		public class ReportIntervalDisplayModel : ReportIntervalSettingDto
		{
			public bool IsExisting { get; set; }
			public bool HasSpecificIntervals => SpecificIntervals != null && SpecificIntervals.Count > 0;
		}

		/// <summary>
		/// Selectable wrapper for one external report collection. The constructor copies its id,
		/// display name, project id and type into notifying properties and keeps the source in
		/// Original, which the selection setters push into the wizard Context.
		/// </summary>
		public class ExternalReportDisplayModel : INotifyPropertyChanged
		{
			private bool _isSelected = false;
			private string _id;
			private string _name;
			private string _projectId;
			private ReportType _type;
			public event PropertyChangedEventHandler PropertyChanged;
			/// <summary>
			/// CallerMemberName fills in the calling property's name, so each setter raises its own
			/// name without passing it.
			/// </summary>
			private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
			public ExternalReportDisplayModel(ExternalReportCollection original)
			{
				Original = original;
				Id = Original._id;
				Name = Original.DisplayName;
				ProjectId = Original.ProjectId;
				Type = Original.ReportType;
			}
			public bool IsSelected
			{
				get => _isSelected;
				set
				{
					if (_isSelected == value)
						return;

					_isSelected = value;
					NotifyPropertyChanged();
				}
			}
			public string Id
			{
				get => _id;
				set
				{
					// string.Equals on two strings is ordinal and case-sensitive, and two nulls
					// count as equal, so no event is raised for them.
					if (string.Equals(_id, value))
						return;

					_id = value;
					NotifyPropertyChanged();
				}
			}
			public string Name
			{
				get => _name;
				set
				{
					if (string.Equals(_name, value))
						return;

					_name = value;
					NotifyPropertyChanged();
				}
			}
			public string ProjectId
			{
				get => _projectId;
				set
				{
					if (string.Equals(_projectId, value))
						return;

					_projectId = value;
					NotifyPropertyChanged();
				}
			}
			public ReportType Type
			{
				get => _type;
				set
				{
					if (_type == value)
						return;

					_type = value;
					NotifyPropertyChanged();
				}
			}
			public ExternalReportCollection Original { get; }
		}

		public override string Label { get; } = "Interval";

		public override int Index { get; } = 2;

		private string _projectId;
		private string _boreholeId;

		/// <summary>
		/// The step can only be activated at project level with a project id and a name of at least
		/// three characters. For example, the name "ab" returns false before the base check is
		/// reached, and a null name returns early so that Length is never read on null.
		/// </summary>
		public override bool CanActivate(ReportIntervalWizardContext result)
		{
			if (result.Name == null)
				return false;

			if (result.Name.Length < 3)
				return false;

			return base.CanActivate(result)
				   && result.Level != null
				   && result.ProjectId != null
				   && result.Level == ReportIntervalLevel.Project;
		}

		private ObservableCollection<ReportIntervalDisplayModel> _reportIntervals = new ObservableCollection<ReportIntervalDisplayModel>();

		/// <summary>
		/// Filled only by HandleExternalReportsChanged; each list holds one privacy and one report
		/// family, sorted by name.
		/// </summary>
		public ObservableCollection<ExternalReportDisplayModel> Reports { get; } = new ObservableCollection<ExternalReportDisplayModel>();
		public ObservableCollection<ExternalReportDisplayModel> Lithologies { get; } = new ObservableCollection<ExternalReportDisplayModel>();
		public ObservableCollection<ExternalReportDisplayModel> PrivateReports { get; } = new ObservableCollection<ExternalReportDisplayModel>();
		public ObservableCollection<ExternalReportDisplayModel> PrivateLithologies { get; } = new ObservableCollection<ExternalReportDisplayModel>();

		public ProjectIntervalConfiguration_ReportIntervalWizardViewModel(IStore<AppState> store)
			: base(store)
		{ }

		/// <summary>
		/// Must be called before Update does any work; while the project id is null, every Update
		/// returns at once.
		/// </summary>
		public void Init(string projectId, string boreholeId)
		{
			_projectId = projectId;
			_boreholeId = boreholeId;
		}

		private string _projectHeader;
		public string ProjectHeader
		{
			get => _projectHeader;
			set
			{
				if (string.Equals(_projectHeader, value))
					return;

				_projectHeader = value;
				RaisePropertyChanged(() => ProjectHeader);
			}
		}

		private bool _canAddReportInterval = false;
		public bool CanAddReportInterval
		{
			get => _canAddReportInterval;
			set
			{
				if (_canAddReportInterval == value)
					return;

				_canAddReportInterval = value;
				RaisePropertyChanged(() => CanAddReportInterval);
			}
		}
		private bool _initialized = false;
		private bool _configurationPopulated = false;
		/// <summary>
		/// Runs once per instance, because the flag is set on the first call; the header is
		/// "Project", a line break, then the project name.
		/// </summary>
		private void Initialize(AppState state)
		{
			if (_initialized)
				return;
			_initialized = true;

			var projectState = state.GetProject(_projectId);

			ProjectHeader = "Project" + Environment.NewLine + projectState.Name;
		}
		protected override void Update(AppState state)
		{
			if (_projectId == null)
				return;

			Initialize(state);

			var projectState = state.GetProject(_projectId);
			var boreholeState = state.GetBorehole(_projectId, _boreholeId);

			// Interval reads straight from Context, which this class does not watch, so it is
			// re-raised on every update to keep bindings current.
			RaisePropertyChanged(() => Interval);

			// The four lists are rebuilt only when DidChange reports a new change date for the
			// share status.
			if (DidChange(projectState.ExternalReportShareStatus.ChangedDate, "projectState.ExternalReportShareStatus.ChangedDate"))
			{
				HandleExternalReportsChanged(projectState);
			}

			// This runs after the list rebuild so that PopulateFromSourceInfo can find reports by
			// name. It runs only once until OnResume or ClearExistingInterval resets the flag.
			if (Context.SelectedGroupedReportIntervalSettings != null && _configurationPopulated == false)
			{
				PopulateFromSelectedInterval();
			}

			if (DidChange(boreholeState.ReportIntervalState.ReportIntervalSettings.LastStatusChange("boreholeState.ReportIntervalState.ReportIntervalSettings")))
			{
				HandleReportIntervalChanged();
			}

			// Runs last so that HasErrors reflects any mode or interval set above.
			SetErrors();
		}

		public override void OnResume()
		{
			base.OnResume();

			// Resetting the flag makes the next Update apply the selected setting again when the
			// step is re-entered.
			_configurationPopulated = false;
		}

		/// <summary>
		/// Copies a chosen existing setting into the wizard. Context.Interval is overwritten even
		/// with null. A non-null interval selects static mode, and source info may then switch the
		/// mode to a report type. For example, interval 5 with a source naming a shared core log
		/// found in Lithologies ends with Interval 5 and IntervalType Lithology.
		/// </summary>
		private void PopulateFromSelectedInterval()
		{
			if (Context.SelectedGroupedReportIntervalSettings == null)
				return;

			if (_configurationPopulated == true)
				return;

			var setting = Context.SelectedGroupedReportIntervalSettings;

			//if there is an interval, set it
			Context.Interval = setting.Interval;
			RaisePropertyChanged(() => Interval);
			if (setting.Interval != null)
			{
				Context.IntervalType = IntervalConfigurationType.StaticInterval;
				_interval = setting.Interval;
				RaisePropertyChanged(() => IsStaticInterval);
			}

			//Populate with the sources info
			if (setting.SourceInfo != null)
			{
				PopulateFromSourceInfo(setting.SourceInfo);
			}

			// The flag is set even when the source report was not found, so the lookup is not
			// retried on every update.
			_configurationPopulated = true;

			RaisePropertyChanged(() => IsUsingExistingInterval);
		}

		/// <summary>
		/// True when an existing setting names a source report that is absent from the lists.
		/// IsUsingExistingInterval depends on it, so that property is raised as well.
		/// </summary>
		private bool _sourceReportNotFound = false;
		public bool SourceReportNotFound
		{
			get => _sourceReportNotFound;
			set
			{
				if (_sourceReportNotFound == value)
					return;

				_sourceReportNotFound = value;
				RaisePropertyChanged(() => IsUsingExistingInterval);
				RaisePropertyChanged(() => SourceReportNotFound);
				RaisePropertyChanged(() => SourceReportNotFound);
			}
		}

		private string _sourceReportName;
		public string SourceReportName
		{
			get => _sourceReportName;
			set
			{
				if (string.Equals(_sourceReportName, value))
					return;

				_sourceReportName = value;
				RaisePropertyChanged(() => SourceReportName);
			}
		}

		/// <summary>
		/// Picks a list by privacy and type: CoreLog or None searches a lithology list, and any
		/// other type searches a report list. It takes the first case-insensitive name match. A
		/// match goes through the Selected setter, which marks the row and pushes its Original into
		/// Context.SelectedExternalReport.
		/// </summary>
		private void PopulateFromSourceInfo(ReportSourceInfo sourceInfo)
		{
			if (sourceInfo == null)
				return;

			ExternalReportDisplayModel foundReport = null;
			if (sourceInfo.IsPrivate)
			{
				//if the report is a private lithology
				if (sourceInfo.ReportType == ReportType.CoreLog || sourceInfo.ReportType == ReportType.None)
				{
					foundReport = PrivateLithologies.FirstOrDefault(x => x.Name.Equals(sourceInfo.ReportName, StringComparison.OrdinalIgnoreCase));
					if (foundReport != null)
					{
						SelectedPrivateLithology = foundReport;
						// The mode is set here directly because, while an existing setting is
						// selected, IsUsingExistingInterval makes the Is* setters leave
						// IntervalType unchanged.
						Context.IntervalType = IntervalConfigurationType.PrivateLithology;
						RaisePropertyChanged(() => IsPrivateLithology);
					}
				}
				else //The report is a private grouter or image export
				{
					foundReport = PrivateReports.FirstOrDefault(x => x.Name.Equals(sourceInfo.ReportName, StringComparison.OrdinalIgnoreCase));
					if (foundReport != null)
					{
						SelectedPrivateReport = foundReport;
						Context.IntervalType = IntervalConfigurationType.PrivateImportedReport;
						RaisePropertyChanged(() => IsPrivateReport);
					}
				}
			}
			else
			{
				//if the report is a lithology
				if (sourceInfo.ReportType == ReportType.CoreLog || sourceInfo.ReportType == ReportType.None)
				{
					foundReport = Lithologies.FirstOrDefault(x => x.Name.Equals(sourceInfo.ReportName, StringComparison.OrdinalIgnoreCase));
					if (foundReport != null)
					{
						SelectedLithology = foundReport;
						Context.IntervalType = IntervalConfigurationType.Lithology;
						RaisePropertyChanged(() => IsLithology);
					}
				}
				else //The report is a grouter or image export
				{
					foundReport = Reports.FirstOrDefault(x => x.Name.Equals(sourceInfo.ReportName, StringComparison.OrdinalIgnoreCase));
					if (foundReport != null)
					{
						SelectedReport = foundReport;
						Context.IntervalType = IntervalConfigurationType.ImportedReport;
						RaisePropertyChanged(() => IsImportedReport);
					}
				}
			}

			// With no match, the name is kept for display. IsUsingExistingInterval then becomes
			// false, which unlocks the mode toggles.
			if (foundReport == null)
			{
				SourceReportNotFound = true;
				SourceReportName = sourceInfo.ReportName;
				RaisePropertyChanged(() => SourceReportName);
			}
			else
			{
				SourceReportNotFound = false;
			}
		}

		/// <summary>
		/// Drops the chosen setting and resets the populate flag, so a later selection is applied
		/// again on the next Update.
		/// </summary>
		public void ClearExistingInterval()
		{
			Context.SelectedGroupedReportIntervalSettings = null;
			_configurationPopulated = false;

			SourceReportNotFound = false;
			RaisePropertyChanged(() => IsUsingExistingInterval);
		}

		public ObservableCollection<ReportIntervalDisplayModel> ReportIntervals
		{
			get => _reportIntervals;
			set
			{
				if (Equals(_reportIntervals, value))
					return;

				_reportIntervals = value;
				RaisePropertyChanged(() => ReportIntervals);
			}
		}

		/// <summary>
		/// The Is* properties act like radio buttons over Context.IntervalType. Setting true
		/// switches the mode only when no existing interval is in use, and setting false changes
		/// nothing beyond a notification. To switch modes, set another one to true.
		/// </summary>
		public bool IsStaticInterval
		{
			get => Context.IntervalType == IntervalConfigurationType.StaticInterval;
			set
			{
				if (IsStaticInterval == value)
					return;

				if (value && IsUsingExistingInterval == false)
				{
					Context.IntervalType = IntervalConfigurationType.StaticInterval;
					// A static interval has no source report, so any earlier report choice is
					// cleared from Context.
					Context.SelectedExternalReport = null;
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
					return;

				if (value && IsUsingExistingInterval == false)
				{
					Context.IntervalType = IntervalConfigurationType.ImportedReport;
					// The mode's current selection, or null if none is made yet, becomes the
					// Context's external report.
					Context.SelectedExternalReport = SelectedReport?.Original;
					SetErrors();
				}
				RaisePropertyChanged(() => IsImportedReport);
			}
		}
		public bool IsPrivateReport
		{
			get => Context.IntervalType == IntervalConfigurationType.PrivateImportedReport;
			set
			{
				if (IsPrivateReport == value)
					return;

				if (value && IsUsingExistingInterval == false)
				{
					Context.IntervalType = IntervalConfigurationType.PrivateImportedReport;
					Context.SelectedExternalReport = SelectedPrivateReport?.Original;
					SetErrors();
				}
				RaisePropertyChanged(() => IsPrivateReport);
			}
		}

		public bool IsLithology
		{
			get => Context.IntervalType == IntervalConfigurationType.Lithology;
			set
			{
				if (IsLithology == value)
					return;

				if (value && IsUsingExistingInterval == false)
				{
					Context.IntervalType = IntervalConfigurationType.Lithology;
					Context.SelectedExternalReport = SelectedLithology?.Original;
					SetErrors();
				}
				RaisePropertyChanged(() => IsLithology);
			}
		}

		public bool IsPrivateLithology
		{
			get => Context.IntervalType == IntervalConfigurationType.PrivateLithology;
			set
			{
				if (IsPrivateLithology == value)
					return;

				if (value && IsUsingExistingInterval == false)
				{
					Context.IntervalType = IntervalConfigurationType.PrivateLithology;
					Context.SelectedExternalReport = SelectedPrivateLithology?.Original;
					SetErrors();
				}
				RaisePropertyChanged(() => IsPrivateLithology);
			}
		}

		private double? _interval;
		private double? _subInterval;
		private double? _maxInterval;

		/// <summary>
		/// Writes through to Context and rechecks errors, because the static-interval duplicate
		/// check depends on this value.
		/// </summary>
		public double? Interval
		{
			get => Context.Interval;
			set
			{
				if (Context.Interval == value)
					return;

				Context.Interval = value;
				SetErrors();
				RaisePropertyChanged(() => Interval);
			}
		}
		public double? SubInterval
		{
			get => Context.Interval;
		}
		public double? MaxInterval
		{
			get => _maxInterval;
		}

		private ExternalReportDisplayModel _selectedLithology = null;
		private ExternalReportDisplayModel _selectedPrivateLithology = null;

		private ExternalReportDisplayModel _selectedReport = null;
		private ExternalReportDisplayModel _selectedPrivateReport = null;


		/// <summary>
		/// The four Selected setters work alike. Each clears IsSelected on the old row, marks the
		/// new one and pushes its Original into Context, then sets its Is* flag to switch mode. For
		/// example, picking a lithology while in static mode sets IntervalType to Lithology, and
		/// SetErrors then makes HasErrors false.
		/// </summary>
		public ExternalReportDisplayModel SelectedLithology
		{
			get => _selectedLithology;
			set
			{
				if (_selectedLithology == value)
					return;

				//Reset the selection
				if (_selectedLithology != null)
				{
					_selectedLithology.IsSelected = false;
				}

				_selectedLithology = value;
				RaisePropertyChanged(() => SelectedLithology);

				//Set the selection
				if (_selectedLithology != null)
				{
					_selectedLithology.IsSelected = true;
					Context.SelectedExternalReport = _selectedLithology.Original;
				}
				else
				{
					Context.SelectedReport = null;
					_selectedLithology = null;
					RaisePropertyChanged(() => SelectedLithology);
				}

				IsLithology = true;
			}
		}

		public ExternalReportDisplayModel SelectedPrivateLithology
		{
			get => _selectedPrivateLithology;
			set
			{
				if (_selectedPrivateLithology == value)
					return;

				//Reset the selection
				if (_selectedPrivateLithology != null)
				{
					_selectedPrivateLithology.IsSelected = false;
				}

				_selectedPrivateLithology = value;
				RaisePropertyChanged(() => SelectedPrivateLithology);

				//Set the selection
				if (_selectedPrivateLithology != null)
				{
					_selectedPrivateLithology.IsSelected = true;
					Context.SelectedExternalReport = _selectedPrivateLithology.Original;
				}
				else
				{
					Context.SelectedReport = null;
					_selectedPrivateLithology = null;
					RaisePropertyChanged(() => SelectedPrivateLithology);
				}

				IsPrivateLithology = true;
			}
		}

		public ExternalReportDisplayModel SelectedReport
		{
			get => _selectedReport;
			set
			{
				if (_selectedReport == value)
					return;

				//Reset the selection
				if (_selectedReport != null)
				{
					_selectedReport.IsSelected = false;
				}

				_selectedReport = value;
				RaisePropertyChanged(() => SelectedReport);

				//Set the selection
				if (_selectedReport != null)
				{
					_selectedReport.IsSelected = true;
					Context.SelectedExternalReport = _selectedReport.Original;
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

		public ExternalReportDisplayModel SelectedPrivateReport
		{
			get => _selectedPrivateReport;
			set
			{
				if (_selectedPrivateReport == value)
					return;

				//Reset the selection
				if (_selectedPrivateReport != null)
				{
					_selectedPrivateReport.IsSelected = false;
				}

				_selectedPrivateReport = value;
				RaisePropertyChanged(() => SelectedPrivateReport);

				//Set the selection
				if (_selectedPrivateReport != null)
				{
					_selectedPrivateReport.IsSelected = true;
					Context.SelectedExternalReport = _selectedPrivateReport.Original;
				}
				else
				{
					Context.SelectedReport = null;
					_selectedPrivateReport = null;
					RaisePropertyChanged(() => SelectedPrivateReport);
				}

				IsPrivateReport = true;
			}
		}


		/// <summary>
		/// Clears and refills all four lists. Shared collections without an _id are skipped. Grout
		/// volume-by-depth and grout rate-by-time go to the report lists, CoreLog goes to the
		/// lithology lists, other types are dropped, and each list is sorted by name.
		/// </summary>
		private void HandleExternalReportsChanged(ProjectState projectState)
		{
			Reports.Clear();
			PrivateReports.Clear();
			Lithologies.Clear();
			PrivateLithologies.Clear();
			var nonPrivateReportCollections = new List<ExternalReportDisplayModel>();
			var privateReportCollections = new List<ExternalReportDisplayModel>();
			foreach (var externalReportCollection in projectState.ExternalReportCollections.Where(x => (x.IsPrivate == false) && (x._id != null)))
			{
				var model = new ExternalReportDisplayModel(externalReportCollection);
				nonPrivateReportCollections.Add(model);
			}

			foreach (var externalReportCollection in projectState.ExternalReportCollections.Where(x => x.IsPrivate))
			{
				var model = new ExternalReportDisplayModel(externalReportCollection);
				privateReportCollections.Add(model);
			}

			foreach (var collection in nonPrivateReportCollections.Where(x => x.Type == ReportType.GroutVolumeByDepth || x.Type == ReportType.GroutRateByTime).OrderBy(x => x.Name))
			{
				Reports.Add(collection);
			}

			foreach (var collection in nonPrivateReportCollections.Where(x => x.Type == ReportType.CoreLog).OrderBy(x => x.Name))
			{
				Lithologies.Add(collection);
			}

			foreach (var collection in privateReportCollections.Where(x => x.Type == ReportType.GroutVolumeByDepth || x.Type == ReportType.GroutRateByTime).OrderBy(x => x.Name))
			{
				PrivateReports.Add(collection);
			}

			foreach (var collection in privateReportCollections.Where(x => x.Type == ReportType.CoreLog).OrderBy(x => x.Name))
			{
				PrivateLithologies.Add(collection);
			}

			RaisePropertyChanged(() => Reports);
			RaisePropertyChanged(() => PrivateReports);
			RaisePropertyChanged(() => Lithologies);
			RaisePropertyChanged(() => PrivateLithologies);
		}

		/// <summary>
		/// Rows are rebuilt from Context.ReportIntervalModels, not read from the borehole state
		/// that triggered the rebuild.
		/// </summary>
		private void HandleReportIntervalChanged()
		{
			ReportIntervals.Clear();

			foreach (var reportIntervalSettingDto in Context.ReportIntervalModels)
			{
				AddReportIntervalDisplayModel(reportIntervalSettingDto);
			}

			RaisePropertyChanged(() => ReportIntervals);
		}

		private void AddReportIntervalDisplayModel(ReportIntervalSettingDto model)
		{
			// IsExisting is not set here, so it keeps its default of false.
			var displayModel = new ReportIntervalDisplayModel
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
			ReportIntervals.Add(displayModel);
		}
		/// <summary>
		/// Only static mode can have errors, and those come from Context.AlreadyExists. Every other
		/// mode clears HasErrors.
		/// </summary>
		private void SetErrors()
		{
			if (Context.IntervalType == IntervalConfigurationType.StaticInterval)
			{
				HasErrors = Context.AlreadyExists();
			}
			else
			{
				HasErrors = false;
			}
		}

		private bool _hasErrors = false;
		public bool HasErrors
		{
			get { return _hasErrors; }
			set
			{
				if (_hasErrors == value)
					return;
				_hasErrors = value;
				RaisePropertyChanged(() => HasErrors);
			}
		}

		/// <summary>
		/// True when an existing setting is selected and its source report was found or it had
		/// none. For example, a selected setting whose source report is missing yields false.
		/// </summary>
		public bool IsUsingExistingInterval => Context.SelectedGroupedReportIntervalSettings != null && SourceReportNotFound == false;
	}
}
