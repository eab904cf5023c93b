/*
 * View model for editing one series' workspace alias: its display name, its description, an
 * optional value-range override and the scope the settings apply to. The constructor seeds the
 * editable fields from the saved workspace series when there is one, otherwise from the original
 * name and range, then builds the scope choices. Edits go into bindable properties. SaveCommand
 * snapshots them and dispatches alias and range messages through the supplied callback,
 * CancelCommand restores the last saved name and description, and DeleteCommand dispatches alias
 * removal and reverts to the original name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using WorkspaceSaveScope = IXTADOR.Shared.Services.Workspace.DataTransferObjects.WorkspaceSaveScope;

namespace Mitatix.App.Common.Components.ProjectFinder.Workspace
{
	public partial class EditableSeries : MvxNotifyPropertyChanged
	{
		/// <summary>
		/// These ids and the callback are fixed at construction; every message the commands build
		/// carries the project or report id and goes out through _dispatch.
		/// </summary>
		private readonly string _projectId;
		private readonly string _reportId;
		private readonly Action<Message> _dispatch;
		private readonly string _originalName;
		/// <summary>
		/// Hold the last saved name and description; Cancel restores Name and Description from them
		/// and Save overwrites them.
		/// </summary>
		private string _editedName;
		private string _editedDescription;
		/// <summary>
		/// Set from the saved range in the constructor, and in Save when the min is not below the
		/// max.
		/// </summary>
		private double _editedMinValueOverride;
		private double _editedMaxValueOverride;
		private SeriesRange _originalSeriesRange;

		/// <summary>
		/// Last saved workspace series, or null if there is none; it is passed as the previous
		/// value in the alias message and replaced after each save.
		/// </summary>
		private WorkspaceSeriesExtended _workspaceSeries;

		private bool _isEditing;
		private bool _isWorkspaceSeries;
		private bool _overrideRange;
		private string _name;
		private string _description;
		private double _minValueOverride;
		private double _maxValueOverride;
		private double _minValue;
		private double _maxValue;
		private bool _rangeValuesExcluded;

		public EditableSeries(string key, string reportId, string reportName, Action<Message> dispatch, string projectId, string sensorTitle, string originalName, SeriesRange originalSeriesRange, WorkspaceSeriesExtended workspaceSeries)
		{
			Key = key;
			_originalName = originalName;
			_projectId = projectId;
			_reportId = reportId;
			_dispatch = dispatch;
			SensorTitle = sensorTitle;
			ReportName = reportName;
			_originalSeriesRange = originalSeriesRange;
			_workspaceSeries = workspaceSeries;

			// A saved title wins; with no workspace series or a null title the original name is
			// used, and the description falls back to an empty string.
			_editedName = _workspaceSeries?.Title ?? originalName;
			_editedDescription = _workspaceSeries?.Description ?? "";

			var savedRange = _workspaceSeries?.Range;
			// Without an original range no override is possible, and MinValue, MaxValue and both
			// overrides stay at 0.
			if (originalSeriesRange == null)
				CanOverrideRange = false;
			else
			{
				CanOverrideRange = true;

				MinValue = originalSeriesRange.From;
				MaxValue = originalSeriesRange.To;

				// Example: an original range of 0..100 with a saved 10..50 gives MinValue 0,
				// MaxValue 100, overrides 10 and 50, and OverrideRange on; with no saved range the
				// overrides start at 0 and 100 and OverrideRange stays off.
				if (savedRange != null)
				{
					_editedMinValueOverride = savedRange.From;
					_editedMaxValueOverride = savedRange.To;
					MinValueOverride = _editedMinValueOverride;
					MaxValueOverride = _editedMaxValueOverride;
					RangeValuesExcluded = savedRange.IsExcluded;
					OverrideRange = true;
				}
				else
				{
					MinValueOverride = originalSeriesRange.From;
					MaxValueOverride = originalSeriesRange.To;
					RangeValuesExcluded = false;
				}
			}

			// Name and Description go through their setters so bound views are notified; the scope
			// options are built last and preselect the saved scope.
			IsWorkspaceSeries = _workspaceSeries != null;
			Name = _editedName;
			Description = _editedDescription;


			InitScopeOptions(originalName, sensorTitle, reportName, _workspaceSeries?.SettingScope?.Scope);
		}

		public string OriginalSeriesName => _originalName;

		public string Key { get; }

		public string SensorTitle { get; }
		public string ReportName { get; }

		public bool IsEditing
		{
			get { return _isEditing; }
			set
			{
				// The equality guard skips redundant notifications; the two computed properties
				// that read IsEditing are raised along with it.
				if (_isEditing == value) return;
				_isEditing = value;
				RaisePropertyChanged(() => IsWorkspaceSeriesAndNotEditing);
				RaisePropertyChanged(() => ShowDescription);
				RaisePropertyChanged(() => IsEditing);
			}
		}

		public bool IsWorkspaceSeries
		{
			get { return _isWorkspaceSeries; }
			set
			{
				if (_isWorkspaceSeries == value) return;
				_isWorkspaceSeries = value;
				RaisePropertyChanged(() => IsWorkspaceSeriesAndNotEditing);
				RaisePropertyChanged(() => IsWorkspaceSeries);
			}
		}

		/// <summary>
		/// True for a saved alias while edit mode is off.
		/// </summary>
		public bool IsWorkspaceSeriesAndNotEditing
		{
			get { return IsWorkspaceSeries && !IsEditing; }
		}

		public bool CanOverrideRange { get; }

		public bool OverrideRange
		{
			get { return _overrideRange; }
			set
			{
				if (_overrideRange == value) return;
				_overrideRange = value;
				RaisePropertyChanged(() => SaveCommand);
				RaisePropertyChanged(() => OverrideRange);
			}
		}

		public string Name
		{
			get { return _name; }
			set
			{
				if (string.Equals(_name, value)) return;
				_name = value;
				RaisePropertyChanged(() => HasScopeSaveEdits);
				RaisePropertyChanged(() => SaveCommand);
				RaisePropertyChanged(() => Name);
				RaisePropertyChanged(() => Name);
				RaisePropertyChanged(() => HasScopeSaveEdits);
			}
		}

		public string Description
		{
			get { return _description; }
			set
			{
				if (string.Equals(_description, value)) return;
				_description = value;
				RaisePropertyChanged(() => ShowDescription);
				RaisePropertyChanged(() => HasScopeSaveEdits);
				RaisePropertyChanged(() => SaveCommand);
				RaisePropertyChanged(() => Description);
				RaisePropertyChanged(() => Description);
				RaisePropertyChanged(() => HasScopeSaveEdits);
			}
		}

		public double MinValueOverride
		{
			get { return _minValueOverride; }
			set
			{
				if (_minValueOverride == value) return;
				_minValueOverride = value;
				RaisePropertyChanged(() => HasScopeSaveEdits);
				RaisePropertyChanged(() => SaveCommand);
				RaisePropertyChanged(() => MinValueOverride);
				RaisePropertyChanged(() => MinValueOverride);
				RaisePropertyChanged(() => HasScopeSaveEdits);
			}
		}

		public double MaxValueOverride
		{
			get { return _maxValueOverride; }
			set
			{
				if (_maxValueOverride == value) return;
				_maxValueOverride = value;
				RaisePropertyChanged(() => HasScopeSaveEdits);
				RaisePropertyChanged(() => SaveCommand);
				RaisePropertyChanged(() => MaxValueOverride);
				RaisePropertyChanged(() => MaxValueOverride);
				RaisePropertyChanged(() => HasScopeSaveEdits);
			}
		}

		/// <summary>
		/// Shown only when the description has non-whitespace text and editing is off, so both the
		/// Description and IsEditing setters raise it.
		/// </summary>
		public bool ShowDescription
		{
			get { return !string.IsNullOrWhiteSpace(Description) && !IsEditing; }
		}

		public double MinValue
		{
			get { return _minValue; }
			set
			{
				if (_minValue == value) return;
				_minValue = value;
				RaisePropertyChanged(() => MinValue);
			}
		}

		public double MaxValue
		{
			get { return _maxValue; }
			set
			{
				if (_maxValue == value) return;
				_maxValue = value;
				RaisePropertyChanged(() => MaxValue);
			}
		}

		public bool RangeValuesExcluded
		{
			get { return _rangeValuesExcluded; }
			set
			{
				if (_rangeValuesExcluded == value) return;
				_rangeValuesExcluded = value;
				RaisePropertyChanged(() => SaveCommand);
				RaisePropertyChanged(() => RangeValuesExcluded);
			}
		}

		private void InitScopeOptions(string originalName, string sensorTitle, string reportName, WorkspaceSaveScope? scope)
		{
			ScopeOptions = new ObservableCollection<ScopeOption>
			{
				new ScopeOption()
				{
					DisplayName = "All Series",
					Description = "All series named " + originalName + " in this workspace",
					ScopeId = WorkspaceSaveScope.AllSeries
				},
				new ScopeOption()
				{
					DisplayName = "This Sensor",
					Description = "Series named " + originalName + " in sensor " + sensorTitle,
					ScopeId = WorkspaceSaveScope.Sensor,
				},
				new ScopeOption()
				{
					DisplayName = "This Report",
					Description = "This report and other instances of [" + sensorTitle + "] " + reportName,
					ScopeId = WorkspaceSaveScope.Report
				}
			};

			// Picks the option whose ScopeId matches the saved scope; a null or unmatched scope
			// falls back to the first option, All Series.
			SelectedScope = ScopeOptions.FirstOrDefault(Sensor => Sensor.ScopeId == scope) ?? ScopeOptions.FirstOrDefault();
		}

		private ObservableCollection<ScopeOption> _scopeOptions;

		public ObservableCollection<ScopeOption> ScopeOptions
		{
			get { return _scopeOptions; }
			private set
			{
				if (Equals(_scopeOptions, value)) return;
				_scopeOptions = value;
				RaisePropertyChanged(() => ScopeOptions);
			}
		}

		private ScopeOption _selectedScope;

		public ScopeOption SelectedScope
		{
			get { return _selectedScope; }
			set
			{
				if (Equals(_selectedScope, value)) return;
				_selectedScope = value;
				RaisePropertyChanged(() => SaveCommand);
				RaisePropertyChanged(() => SelectedScope);
			}
		}

		public class ScopeOption
		{
			public string DisplayName { get; set; }
			public string Description { get; set; }
			public WorkspaceSaveScope ScopeId { get; set; }
		}

		#region Commands

		/// <summary>
		/// Each command property builds a new MvxCommand on every read, so the commands hold no
		/// state of their own.
		/// </summary>
		public ICommand EditCommand => new MvxCommand(() =>
		{
			IsEditing = true;
		});

		/// <summary>
		/// Only name and description revert; the range fields and the selected scope keep their
		/// current values.
		/// </summary>
		public ICommand CancelCommand => new MvxCommand(() =>
		{
			Name = _editedName;
			Description = _editedDescription;
			IsEditing = false;
		});

		/// <summary>
		/// Snapshots the current edits as the saved values, then dispatches the alias message with
		/// both the new and the previous workspace series.
		/// </summary>
		public ICommand SaveCommand => new MvxCommand(() =>
		{
			_editedName = Name;
			_editedDescription = Description;

			var series = new WorkspaceSeriesExtended
			{
				Title = _editedName,
				Description = _editedDescription,
				Range = OverrideRange ? new SeriesRange
				{
					From = MinValueOverride,
					To = MaxValueOverride,
					IsExcluded = RangeValuesExcluded
				} : null,
				SettingScope = WorkspaceSeriesScopeIdentifier.Create(SelectedScope.ScopeId, this.SensorTitle, this.ReportName)
			};

			_dispatch(new AliasSeriesForWorkspaceMessage(_projectId, Key, OriginalSeriesName, series, _workspaceSeries));
			// The next save passes this series as the previous one.
			_workspaceSeries = series;

			// Range messages are sent only when an original range exists. Example: overrides 10
			// and 50 send a limit message; 50 and 10, or equal values, send nothing and only store
			// the values; with the override off, a reset is sent.
			if (CanOverrideRange)
			{
				if (OverrideRange)
				{
					if (MinValueOverride < MaxValueOverride)
					{
						_dispatch(new LimitSeriesRangeForReportMessage(_reportId, Key,
							new SeriesRange
							{
								From = MinValueOverride,
								To = MaxValueOverride,
								IsExcluded = RangeValuesExcluded
							}, series.SettingScope));
					}
					else
					{
						_editedMinValueOverride = MinValueOverride;
						_editedMaxValueOverride = MaxValueOverride;
					}
				}
				else
				{
					_dispatch(new ResetSeriesRangeForReportMessage(_reportId, Key));
				}
			}

			// After any save, edit mode ends and the series is marked as a workspace series.
			IsEditing = false;
			IsWorkspaceSeries = true;
			RaisePropertyChanged(() => HasScopeSaveEdits);
		});

		/// <summary>
		/// Dispatches removal of the alias, then reverts the name to the original and the
		/// description to null, which ShowDescription treats as empty, and clears the range
		/// override flag locally.
		/// </summary>
		public ICommand DeleteCommand => new MvxCommand(() =>
		{
			_dispatch(new RemoveSeriesAliasFromWorkspaceMessage(_projectId, Key));
			_editedName = _originalName;
			_editedDescription = null;
			Name = _editedName;
			Description = _editedDescription;
			IsWorkspaceSeries = false;
			IsEditing = false;

			OverrideRange = false;
		});

		#endregion

	}
}
