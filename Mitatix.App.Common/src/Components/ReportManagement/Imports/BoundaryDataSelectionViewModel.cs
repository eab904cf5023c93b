/*
 * Runs the import step where exactly one data column is chosen for a boundary report. When the
 * step receives the import context, it installs a from/to depth writer and takes over the
 * context's column list. The candidate columns are those marked Enabled, and that list is rebuilt
 * whenever a column's Enabled flag changes. Each column's Include flag records the selection, and
 * the SelectedDataColumn setter keeps at most one of them set to true.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
	public class BoundaryDataSelectionViewModel : Step<AppState, ImportReportContext>
	{
		private string _projectId;
		private string _boreholeId;
		private string _status;
		private List<PotentialDataColumn> _dataColumns;
		private List<PotentialDataColumn> _possibleColumns;
		private PotentialDataColumn _selectedDataColumn;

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

		public List<PotentialDataColumn> DataColumns
		{
			get
			{
				return _dataColumns;
			}
			private set
			{
				if (object.Equals(_dataColumns, value))
				{
					return;
				}
				_dataColumns = value;
				RaisePropertyChanged(nameof(DataColumns));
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
				if (object.Equals(_possibleColumns, value))
				{
					return;
				}
				_possibleColumns = value;
				RaisePropertyChanged(nameof(PossibleColumns));
			}
		} 

        public PotentialDataColumn SelectedDataColumn
        {
            get { return _selectedDataColumn; }
            set
            {
                // Reselecting the current column returns here, so its Include flag is neither
                // cleared nor re-set.
                if (Equals(_selectedDataColumn, value))
                {
                    return;
                }

                // Clearing the old column before setting the new one keeps a single Include flag
                // set. For example, moving from column A to column B leaves A false and B true.
                if (_selectedDataColumn != null)
                {
                    _selectedDataColumn.Include = false;
                }

                _selectedDataColumn = value;
                RaisePropertyChanged(nameof(SelectedDataColumn));

                if (_selectedDataColumn != null)
                {
                    _selectedDataColumn.Include = true;
                }
            }
        } 

        public override string Label => "Data";

		public override int Index => 4;

		public BoundaryDataSelectionViewModel(IStore<AppState> store) : base(store)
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

			// This replaces any depth writer already in the context, so the preview step always
			// writes two depth fields named FromDepth and ToDepth.
			input.DepthColumnWriter = new FromToDepthColumnWriter("FromDepth", "ToDepth");

			HandleInput(input.DataColumns);
		}

		/// <summary>
		/// This method takes over the given list; it resets every Include flag and hooks each
		/// column's Enabled callback.
		/// </summary>
		public void HandleInput(List<PotentialDataColumn> dataColumns)
		{
			DataColumns = dataColumns;

			// The prior choice is read before the loop clears the Include flags; after the loop it
			// would always be null.
			var selected = dataColumns.FirstOrDefault(x => x.Include && x.Enabled);

			foreach (var item in dataColumns)
			{
				item.Include = false;
				item.OnEnabledChanged = HandleOnEnabledChanged;
			}

			PossibleColumns = new List<PotentialDataColumn>(DataColumns.Where(x => x.Enabled));

            // Resetting to null first makes the next assignment pass the equality check even when
            // the same column was already selected. Without it, that column would keep the Include
            // value of false that the loop just gave it.
            SelectedDataColumn = null;
			if (selected != null)
			{
				SelectedDataColumn = selected;
			}
		}

        private void HandleOnEnabledChanged()
        {
            PossibleColumns = new List<PotentialDataColumn>(DataColumns.Where(x => x.Enabled));
        }

        /// <summary>
        /// The step is available only for two-depth imports that have a data column list and both
        /// depth columns chosen.
        /// </summary>
        public override bool CanActivate(ImportReportContext result)
		{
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

		protected override void Update(AppState state)
		{
		}
	}
}
