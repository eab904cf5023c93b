/*
 * Reads a CSV text file and guides the user through choosing depth and data columns, then rebuilds
 * the chosen columns into a new CSV text that is previewed as a report and finally saved.
 * ImportFile passes the raw text to a depth-column selection view model. Picking a report type
 * then loads either a boundary or a general data-column selection view model, which is fed that
 * depth view model's DataColumns, so ImportFile must run before a type is chosen. Preview and
 * Import share _csvData: Import writes it to the file store and dispatches actions to the store,
 * but when it is empty Import only runs Preview.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Lithology;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ReportManagement.Imports;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using Mitatix.App.Common.Components.Settings.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Components.ReportManagement
{
	public class CsvImportViewModel : MvxComponent<AppState>
	{
	    private readonly IMvxFileStore _fileStore;
	    private readonly IReportViewModelFactory _reportVMFactory;
	    private readonly IMvxViewModelLoader _viewModelLoader;
        private const string DefaultError = "The file could not be read, please try again.";

        public CsvImportViewModel(IStore<AppState> store, IMvxFileStore fileStore,
            IReportViewModelFactory reportVMFactory, IMvxViewModelLoader viewModelLoader) : base(store)
		{
		    _fileStore = fileStore;
		    _reportVMFactory = reportVMFactory;
		    _viewModelLoader = viewModelLoader;
		}

	    /// <summary>
	    /// Returns an error message for the view to show, or null on success; on success ReportName
	    /// is derived from the file name and a fresh depth-column view model is loaded with the raw
	    /// text.
	    /// </summary>
	    public string ImportFile(string path)
	    {
            if (string.IsNullOrWhiteSpace(path))
            {
                return "The file path is empty";
            }

	        string data;
	        // A failed read returns the generic message and leaves ReportName and the depth view
	        // model unchanged.
	        var success = _fileStore.TryReadTextFile(path, out data);
	        if (!success)
	        {
	            return DefaultError;
	        }

            // Accepts both separator styles, so "C:\data/hole.v2.csv" yields "hole.v2.csv" and
            // then the name "hole.v2".
            var filePath = path.Split('/').LastOrDefault()?.Split('\\')?.LastOrDefault();
            if (filePath != null)
            {
                var dotIndex = filePath.LastIndexOf('.');
                // dotIndex must be above zero, so a name such as ".csv" is kept whole rather than
                // becoming an empty string.
                ReportName = dotIndex > 0 ? filePath.Substring(0, dotIndex) : filePath;
            }

	        var vmBundle = new MvxBundle(new Dictionary<string, string>());
	        DepthColumnSelectionViewModel =
	                _viewModelLoader.LoadViewModel(new MvxViewModelRequest<DepthColumnSelectionViewModel>(vmBundle), null)
	                    as DepthColumnSelectionViewModel;
            // The loaded view model is used directly, so a failed load or wrong type would leave
            // it null and throw here.
            DepthColumnSelectionViewModel.HandleInput(data);
	        return null;
	    }

		private string _boreholeId;
	    public string BoreholeId
		{
			get { return _boreholeId; }
			set
			{
				// Each setter also raises ImportCommand so bindings fetch the command again after
				// inputs change.
				if (string.Equals (_boreholeId, value, StringComparison.Ordinal))
					return;

				_boreholeId = value;
				RaisePropertyChanged (nameof (ImportCommand));
				RaisePropertyChanged (nameof (BoreholeId));
			}
		}

        
        /// <summary>
        /// Display labels paired with the report type they select; "Stacked Area" maps to the
        /// multi-series type.
        /// </summary>
        private List<Tuple<string, ReportType>> _reportTypes = new List<Tuple<string, ReportType>>()
        {
            new Tuple<string, ReportType>("Single Series", ReportType.SingleSeriesSelection),
            new Tuple<string, ReportType>("Stacked Area", ReportType.MultiSeriesSelection),
            new Tuple<string, ReportType>("Boundary Report", ReportType.Boundary)
        };

	    public List<Tuple<string, ReportType>> ReportTypes
	    {
	        get { return _reportTypes; }
            private set
            {
                if (Equals(_reportTypes, value))
                    return;
                _reportTypes = value;
                RaisePropertyChanged(nameof(ReportTypes));
            } 
        }

		private Tuple<string, ReportType> _selectedReportType;
        public Tuple<string, ReportType> SelectedReportType
        {
            get
	        {
	            return _selectedReportType;
	        }
			set
			{
				if (Equals (_selectedReportType, value))
					return;
				_selectedReportType = value;

				RaisePropertyChanged (nameof (ImportCommand));
				RaisePropertyChanged (nameof (SelectedReportType));

                // Every change of type replaces the column-selection view model, so column choices
                // made under the previous type are lost.
                var bundle = new MvxBundle();
		        if (_selectedReportType == null)
		        {
		            DataColumnSelectionViewModel = null;
		        }
                else if (_selectedReportType.Item2 == ReportType.Boundary)
                {
                    var vm = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<BoundaryDataSelectionViewModel>(bundle), null) 
                                           as BoundaryDataSelectionViewModel;
                    // Requires DepthColumnSelectionViewModel, which only ImportFile sets; choosing
                    // a type before a file is read throws here.
                    vm.HandleInput(DepthColumnSelectionViewModel.DataColumns);
                    DataColumnSelectionViewModel = vm;
                }
                else
                {
                    var vm = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<DataColumnSelectionViewModel>(bundle), null)
                            as DataColumnSelectionViewModel;
                    vm.HandleInput(DepthColumnSelectionViewModel.DataColumns);
                    DataColumnSelectionViewModel = vm;
                }
			}
		}

		private string _reportName;
		public string ReportName
		{
			get { return _reportName; }
			set
			{
				if (string.Equals (_reportName, value, StringComparison.Ordinal))
					return;

				_reportName = value;
				RaisePropertyChanged (nameof (ImportCommand));
				RaisePropertyChanged (nameof (ReportName));
			}
		}

		private bool _inPreview;
		/// <summary>
		/// Turning preview on runs Preview; if that produced no report, the setter calls itself
		/// with false, which runs BackFromPreview while leaving Status showing why.
		/// </summary>
		public bool InPreview
		{
			get { return _inPreview; }
			set
			{
				if (_inPreview == value)
					return;
				
				_inPreview = value;
				RaisePropertyChanged (nameof (InPreview));

			    if (_inPreview)
			    {
					Preview();
			        if (PreviewReport == null)
			        {
			            InPreview = false;
			        }
			    }
			    else
			    {
                    BackFromPreview();
			    }
			}
		}

		private string _status;
		public string Status
		{
			get { return _status; }
			set
			{
				if (string.Equals (_status, value, StringComparison.Ordinal))
					return;

				_status = value;
				RaisePropertyChanged (nameof (ImportCommand));
				RaisePropertyChanged (nameof (Status));
			}
		}

		private IPausable _previewReport;
		public IPausable PreviewReport
		{
			get { return _previewReport; }
			set
			{
				if (Equals (_previewReport, value))
					return;

				_previewReport = value;
				RaisePropertyChanged (nameof (ImportCommand));
				RaisePropertyChanged (nameof (PreviewReport));
			}
		}

        /// <summary>
        /// CSV text built by the last Preview; null after BackFromPreview or after a preview that
        /// failed validation.
        /// </summary>
        private string _csvData;
		
        
        public ICommand ImportCommand
		{
			get
			{
				// A new command is created on every read, always bound to Import.
				return new MvxCommand (() => Import ());
			}
		}

		public ICommand CancelCommand
		{
			get { return new MvxCommand (() => Close (this)); }
		}

		/// <summary>
		/// Validates and builds the CSV text, then replaces any previous preview child with a new
		/// report view model built from it.
		/// </summary>
		private void Preview()
		{
			_csvData = GetReportData ();
			if (string.IsNullOrEmpty (_csvData))
			{
                if (string.IsNullOrWhiteSpace(Status))
                {
                    Status = "The data is empty, please ensure that there is data in the report.";
                }
				return;
			}

			// Keeps the series shown in the old preview so the rebuilt one can select the same
			// series.
			var series = (PreviewReport as BaseReportViewModel)?.SelectedSeries?.Name;

			if (PreviewReport != null)
				RemoveChild (PreviewReport);

			var report = GetImportedReport ();
			var reportVM = _reportVMFactory.GetViewModelForReport (null, report, null, null);
            var baseReportVM = reportVM as BaseReportViewModel;
		    // The BaseReportViewModel test runs first, so a view model matching both types takes
		    // that branch.
		    var lithologyReportVM = reportVM as BoundaryReportViewModel;
		    if (baseReportVM != null)
            {
                baseReportVM.SeriesToSelect = series;
                baseReportVM.InitWithData(report, _csvData);

                PreviewReport = baseReportVM;
			    AddChild (baseReportVM);

				var mineralReportViewModel = reportVM as MineralReportViewModel;
				if (mineralReportViewModel != null)
				{
					// The mineral preview is forced to show its legend.
					mineralReportViewModel.ShowLegendOverride = true;
				}
            }
		    else if (lithologyReportVM != null)
		    {
		        lithologyReportVM.InitWithData(report, _csvData);

		        PreviewReport = lithologyReportVM;
		        AddChild(lithologyReportVM);
            }
            else
            {
                Status = "An error occurred when loading the report.";
            }
		}

	    private void BackFromPreview()
	    {
	        _csvData = null;
	        if (PreviewReport != null)
	        {
				RemoveChild(PreviewReport);
                PreviewReport = null;
            }
	    }

		private ImportedReport GetImportedReport ()
		{
			// Each call creates a new Guid, so the report saved by Import has a different Id from
			// the one previewed; SelectedReportType must be non-null, which GetReportData checks.
			return new ImportedReport
			{
				Id = Guid.NewGuid().ToString(),
                Name = ReportName,
                BoreholeId = BoreholeId,
                ProjectId = Store.State.NavigationState.ProjectId,
                Type = SelectedReportType.Item2
			};
		}

	    private DepthColumnSelectionViewModel _depthColumnVM;
        public DepthColumnSelectionViewModel DepthColumnSelectionViewModel
        {
            get { return _depthColumnVM; }
            set
            {
                if (Equals(_depthColumnVM, value))
                    return;
                _depthColumnVM = value;
                RaisePropertyChanged(nameof(ImportCommand));
                RaisePropertyChanged(nameof(DepthColumnSelectionViewModel)); 
            }
        }

		private object _dataColumnVM;
		public object DataColumnSelectionViewModel
		{
			get { return _dataColumnVM; }
			set
			{
				if (Equals(_dataColumnVM, value))
					return;
				_dataColumnVM = value;
                RaisePropertyChanged(nameof(ImportCommand));
                RaisePropertyChanged(nameof(DataColumnSelectionViewModel));
			}
		}

		protected override void Update (AppState state)
		{ }

		private void Import()
		{
			// With no built data, Import only runs Preview and returns; a second invocation is
			// needed to save.
			if (string.IsNullOrEmpty(_csvData))
			{
				Preview();
				return;
			}

            var report = GetImportedReport();
            // The folder is ensured before writing so WriteFile has a place for report.Path.
            _fileStore.EnsureFolderExists("Mitatix/ImportedReports/");
            _fileStore.WriteFile(report.Path, _csvData);
		    // The report is added to the store only after its file has been written.
		    Dispatch(new AddImportedReport(report));
            Dispatch(new HideDragDropHintMessage());

            Close(this);
		}

        /// <summary>
        /// Clears Status, then checks the inputs in order; the first failure sets Status and
        /// returns null, otherwise it returns CSV text with a heading row and one row per accepted
        /// depth row.
        /// </summary>
        private string GetReportData()
        {
			Status = null;

            if (string.IsNullOrWhiteSpace(BoreholeId))
            {
                Status = "Borehole not found.";
                return null;
            }

            if (SelectedReportType == null)
            {
                Status = "Please select a report type.";
                return null;
            }

            var dataToImport = new List<PotentialDataColumn>();
            IDepthColumnWriter depthWriter;
            var dataColumn = DataColumnSelectionViewModel as DataColumnSelectionViewModel;
            if (dataColumn != null)
            {
                // General reports keep every column marked Include and write one "Depth" column.
                dataToImport = dataColumn.DataColumns.Where(x => x.Include).ToList();
                depthWriter = new DepthColumnWriter("Depth");
            }
            else
            {
                var boundaryColumn = DataColumnSelectionViewModel as BoundaryDataSelectionViewModel;
                if (boundaryColumn == null)
                {
                    Status = "Selected report type is not supported.";
                    return null;
                }
                var column = boundaryColumn.SelectedDataColumn;
                if (column == null)
                {
                    Status = "Please select the column that contains the boundary information.";
                    return null;
                }
                dataToImport.Add(column);
                // Boundary reports take exactly the one selected column and write "FromDepth" and
                // "ToDepth" columns.
                depthWriter = new FromToDepthColumnWriter("FromDepth", "ToDepth");
            }
            

            if (dataToImport.Count <= 0)
            {
                Status = "No data columns have been selected.";
                return null;
            }

            
			// Exactly one depth mode must be on, with its columns chosen: both flags true or both
			// false fails, as does single mode without a column or two-column mode missing either
			// end.
			if(DepthColumnSelectionViewModel.UseSingleDepthColumn == DepthColumnSelectionViewModel.UseTwoDepthColumn
                || (DepthColumnSelectionViewModel.UseSingleDepthColumn && DepthColumnSelectionViewModel.SelectedDepthColumn == null)
                || (DepthColumnSelectionViewModel.UseTwoDepthColumn && (DepthColumnSelectionViewModel.SelectedFromDepthColumn == null 
                    || DepthColumnSelectionViewModel.SelectedEndDepthColumn == null)))
			{
                    Status = "Please select a valid depth column";
                    return null;
            }

			// The writer's builder collects the whole text, so the heading from the writer is
			// followed by each data column's header name from Item2.
			depthWriter.WriteHeading();
			var data = depthWriter.StringBuilder;
            foreach (var column in dataToImport)
            {
                data.Append("," + column.Column.Item2);
            }
			data.AppendLine();

			if (DepthColumnSelectionViewModel.UseSingleDepthColumn)
			{
				// Item1 is the column index the parser reads depth values from.
				depthWriter.InitializeWithValues(DepthColumnSelectionViewModel.CsvParser.DoubleValuesForColumn(DepthColumnSelectionViewModel.SelectedDepthColumn.Item1));
			}
			else
			{
				depthWriter.InitializeWithValues(DepthColumnSelectionViewModel.CsvParser.DoubleValuesForColumn(DepthColumnSelectionViewModel.SelectedFromDepthColumn.Item1), DepthColumnSelectionViewModel.CsvParser.DoubleValuesForColumn(DepthColumnSelectionViewModel.SelectedEndDepthColumn.Item1));
			}

			for (int i = 0; i < depthWriter.RowCount; i++)
			{
				// Rows the writer does not write are skipped entirely, so their data values are
				// not appended either.
				if (depthWriter.WriteValuesForRow (i))
				{
					foreach (var column in dataToImport)
					{
						// Depth row i pairs with parser row i + 1; a missing value becomes an
						// empty field, so e.g. depth 2.5 with values "7" and null gives "…,7,".
						var value = DepthColumnSelectionViewModel.CsvParser.ValueFor (column.Column.Item1, i + 1) ?? "";
						data.Append("," + value);
					}
					data.AppendLine();
				}
			}

			return data.ToString();
		}
	}
}
