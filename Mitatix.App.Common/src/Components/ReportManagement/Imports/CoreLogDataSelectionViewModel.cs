/*
 * Runs the import step where the short code, name and description columns are chosen for a core
 * log report. Input copies the context's AutoMerge flag into the step and offers the enabled data
 * columns as choices. HandleInput then subscribes to the step's own PropertyChanged event. After
 * that, each change to any property of the step copies the three column choices and AutoMerge back
 * into the shared context. Activation needs both the depth-column step's checks and this step's
 * own checks to pass.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
	public class CoreLogDataSelectionViewModel : Step<AppState, ImportReportContext>
	{
		private string _projectId;
		private string _boreholeId;
		private string _status;
		private List<PotentialDataColumn> _possibleColumns;
		private PotentialDataColumn _shortCodeColumn;
		private PotentialDataColumn _nameColumn;
		private PotentialDataColumn _descriptionColumn;
		/// <summary>
		/// Starts out false, and Input sets it from the context, which defaults to true.
		/// </summary>
		private bool _autoMerge;

		public string Status
		{
			get
			{
				return _status;
			}
			set
			{
				if (string.Equals(_status, value, StringComparison.Ordinal))
				{
					return;
				}
				_status = value;
				RaisePropertyChanged(nameof(Status));
			}
		}

		public List<PotentialDataColumn> PossibleColumns
		{
			get
			{
				return _possibleColumns;
			}
			set
			{
				if (Equals(_possibleColumns, value))
				{
					return;
				}
				_possibleColumns = value;
				RaisePropertyChanged(nameof(PossibleColumns));
			}
		}

		public PotentialDataColumn ShortCodeColumn
		{
			get
			{
				return _shortCodeColumn;
			}
			set
			{
				if (Equals(_shortCodeColumn, value))
				{
					return;
				}
				_shortCodeColumn = value;
				RaisePropertyChanged(nameof(ShortCodeColumn));
			}
		}

		public PotentialDataColumn NameColumn
		{
			get
			{
				return _nameColumn;
			}
			set
			{
				if (Equals(_nameColumn, value))
				{
					return;
				}
				_nameColumn = value;
				RaisePropertyChanged(nameof(NameColumn));
			}
		}

		public PotentialDataColumn DescriptionColumn
		{
			get
			{
				return _descriptionColumn;
			}
			set
			{
				if (Equals(_descriptionColumn, value))
				{
					return;
				}
				_descriptionColumn = value;
				RaisePropertyChanged(nameof(DescriptionColumn));
			}
		}

		public bool AutoMerge
		{
			get
			{
				return _autoMerge;
			}
			set
			{
				if (_autoMerge == value)
				{
					return;
				}
				_autoMerge = value;
				RaisePropertyChanged(nameof(AutoMerge));
			}
		}

		public override string Label => "Data";

		public override int Index => 4;

		public CoreLogDataSelectionViewModel(IStore<AppState> store) : base(store)
		{
		}

		public void Init(string projectId, string boreholeId)
		{
			_projectId = projectId;
			_boreholeId = boreholeId;
		}

		public override void Input(ImportReportContext input)
		{
			base.Input(input);

			input.DepthColumnWriter = new FromToDepthColumnWriter("FromDepth", "ToDepth");

			// AutoMerge is set before HandleInput subscribes, so this assignment does not yet
			// write back to the context.
			AutoMerge = input.AutoMerge;

			HandleInput(input.DataColumns);
		}

		public void HandleInput(List<PotentialDataColumn> dataColumns)
		{
			// Only Enabled columns are offered. A column that becomes enabled later is not added,
			// because this list is built only here.
			PossibleColumns = new List<PotentialDataColumn>(dataColumns.Where(x => x.Enabled));

			// The subscription is added again on every call, so the write-back handler runs once
			// for each call that has been made.
			PropertyChanged += CoreLogDataSelectionViewModel_PropertyChanged;
		}

		/// <summary>
		/// This handler ignores which property changed and copies all four values each time. A
		/// Status change therefore also writes the current column choices into the context.
		/// </summary>
		private void CoreLogDataSelectionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Context.ShortCodeColumn = ShortCodeColumn;
			Context.NameColumn = NameColumn;
			Context.DescriptionColumn = DescriptionColumn;
			Context.AutoMerge = AutoMerge;
		}

		/// <summary>
		/// This check differs from the boundary step's check by also refusing the step while the
		/// context reports data errors.
		/// </summary>
		public static bool CanActivateStep(ImportReportContext result)
		{
			if (result.HasDataErrors)
			{
				return false;
			}

			if (result.DataColumns == null)
			{
				return false;
			}

			if (!result.UseTwoDepthColumn)
			{
				return false;
			}

			if (result.SelectedFromDepthColumn == null || result.SelectedEndDepthColumn == null)
			{
				return false;
			}

			return true;
		}

		public override bool CanActivate(ImportReportContext result)
		{
			return DepthColumnSelectionViewModel.CanActivateStep(result) &&
                   CoreLogDataSelectionViewModel.CanActivateStep(result);
		}

		protected override void Update(AppState state)
		{
		}
	}
}
