/*
 * Runs the wizard's preview step. It builds CSV text for one borehole from the chosen depth and
 * data columns and shows that text in a report view model made by the factory. Picking a borehole
 * rebuilds the preview. Base report models are shown at once, while boundary models are shown
 * after a short delay on the main thread. The graph type properties read through to the current
 * preview when it is a BaseReportViewModel and give null or false otherwise. Init must be called
 * first, because the report ids come from the values it stores.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using System.Threading.Tasks;
using MvvmCross.Plugins.File;
using System.Text;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Lithology;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
	public class PreviewViewModel : Step<AppState, ImportReportContext>
	{
        private readonly IReportViewModelFactory _reportVMFactory;
        private string _projectId;
		private string _boreholeId;
		private IPausable _previewReport;
		private BoreholeInfo _boreholeToPreview;
		private bool _isGraphTypeSelectDialogOpen;
		private bool _canShowGraphTypeSelectDialog;

        /// <summary>
        /// The setter detaches the old preview as a child, raises change events for the properties
        /// that depend on it, and then attaches the new preview.
        /// </summary>
        public IPausable PreviewReport
        {
            get { return _previewReport; }
            set
            {
                if (_previewReport == value)
                {
                    return;
                }

                if (_previewReport != null)
                {
                    RemoveChild(_previewReport);
                }

                _previewReport = value;
                RaisePropertyChanged(nameof(GraphTypes));
                RaisePropertyChanged(nameof(SelectedGraphType));
                RaisePropertyChanged(nameof(CanShowGraphTypeSelectDialog));
				RaisePropertyChanged(nameof(PreviewReport));

                if (_previewReport != null)
                {
                    AddChild(_previewReport);
                }

				RaisePropertyChanged(() => PreviewReport);
            }
        }

		public List<BoreholeInfo> Boreholes
		{
			get
			{
				return _boreholes;
			}
			set
			{
				if (object.Equals(_boreholes, value))
				{
					return;
				}
				_boreholes = value;
				RaisePropertyChanged(nameof(Boreholes));
			}
		}

		public BoreholeInfo BoreholeToPreview
		{
			get
			{
				return _boreholeToPreview;
			}
			set
			{
				if (Equals(_boreholeToPreview, value))
				{
					return;
				}

				if (_boreholeToPreview == value)
				{
					return;
				}

				// The field is assigned before the report is built, so the chosen borehole stays
				// selected even if no preview can be produced.
				_boreholeToPreview = value;

				RaisePropertyChanged(nameof(BoreholeToPreview));

				var reportData = GetReportData(Context, _boreholeToPreview);

				// Blank or null data, including data lost to a swallowed exception in
				// GetReportData, clears the preview.
				if (string.IsNullOrWhiteSpace(reportData))
				{
					PreviewReport = null;
					return;
				}

				var importedReport = GetImportedReport(Context, _boreholeToPreview);
				var vm = _reportVMFactory.GetViewModelForReport(null, importedReport, null, null);

				// These casts are tested in order. A view model that is a BaseReportViewModel
				// takes the first branch, even if it is also a BoundaryReportViewModel.
				BaseReportViewModel reportViewModel = vm as BaseReportViewModel;
                BoundaryReportViewModel boundaryReport = vm as BoundaryReportViewModel;
                if (reportViewModel != null)
				{
					reportViewModel.InitWithData(importedReport, reportData);
					PreviewReport = reportViewModel;
					// Only mineral previews get the legend override, and it is set before
					// InitializationDone runs.
					MineralReportViewModel mineralReport = vm as MineralReportViewModel;
					if (mineralReport != null)
					{
						mineralReport.ShowLegendOverride = true;
					}
					reportViewModel.InitializationDone();
				}
                else if (boundaryReport != null)
				{
					boundaryReport.InitWithData(importedReport, reportData);
					// The preview is cleared first and the boundary model is assigned about 20 ms
					// later on the main thread. Any exception raised while dispatching is ignored,
					// so the preview can stay empty.
					PreviewReport = null;
                    Task.Delay(20).ContinueWith(t =>
                                                {
                                                    try
                                                    {
                                                        Dispatcher.RequestMainThreadAction(() => PreviewReport = boundaryReport, true);
                                                    }
													catch (Exception)
													{
													}
                                                });
				}
				else
				{
					PreviewReport = null;
				}
				// Raised again after the branches because the graph properties read through to
				// PreviewReport, which may have changed above.
				RaisePropertyChanged(() => GraphTypes);
				RaisePropertyChanged(() => SelectedGraphType);
				RaisePropertyChanged(() => CanShowGraphTypeSelectDialog);
			}
		}

        private List<BoreholeInfo> _boreholes = new List<BoreholeInfo>();

		public override string Label => "Preview";

		public override int Index => 5;

		public PreviewViewModel(IStore<AppState> store, IReportViewModelFactory reportVMFactory) : base(store)
		{
			_reportVMFactory = reportVMFactory;
			_canShowGraphTypeSelectDialog = true;
        }

        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        public override void Input(ImportReportContext input)
        {
            base.Input(input);

			// The list is refilled in place, so these two lines raise no Boreholes change event.
			Boreholes.Clear();
			Boreholes.AddRange(input.Boreholes);

			// Setting null first forces the setter to rebuild even when the same first borehole is
			// chosen again. The First call requires at least one borehole and throws on an empty
			// list.
			BoreholeToPreview = null;
			BoreholeToPreview = Boreholes.First();
        }

        private static string GetReportData(ImportReportContext result, BoreholeInfo borehole)
        {
			if (borehole == null || result == null)
			{
				return null;
			}

			// The predicate takes a parser row number, not the writer's row index.
			Func<int, bool> rowInBorehole;
			if (result.BoreholeColumn == null)
			{
				rowInBorehole = input => true;
			}
			else
			{
				// Row values are lowercased again here, and each cell is lowercased before
				// comparison, so "BH1" in the file matches "bh1" in the list.
				var lowercaseNames = borehole.LowercasedRowValues.Select(x => x?.ToLowerInvariant());
				rowInBorehole = input =>
				{
					var lowercaseRowValue = result.CsvParser.ValueFor(result.BoreholeColumn.Item1, input)?.ToLowerInvariant();
					return lowercaseNames.Contains(lowercaseRowValue);
				};
			}

			try
			{
				var potentialDataColumns = new List<PotentialDataColumn>();

				var depthColumnWriter = result.DepthColumnWriter;

				// Heading, depth values and data cells all go into the writer's StringBuilder, and
				// its text is the result.
				var sb = depthColumnWriter.StringBuilder;
				potentialDataColumns = result
							.DataColumns
							.Where(x => x.Include)
							.ToList();

				depthColumnWriter.WriteHeading();

				foreach (var col in potentialDataColumns)
				{
					// Each included column adds ",heading". For example, columns Cu and Au give
					// the depth heading followed by ",Cu,Au".
					sb.Append("," + col.Column.Item2);
				}

				sb.AppendLine();

				if (result.UseSingleDepthColumn)
				{
					depthColumnWriter.InitializeWithValues(result.CsvParser.DoubleValuesForColumn(result.SelectedDepthColumn.Item1));
				}
				else
				{
					depthColumnWriter.InitializeWithValues(result.CsvParser.DoubleValuesForColumn(result.SelectedFromDepthColumn.Item1),
															result.CsvParser.DoubleValuesForColumn(result.SelectedEndDepthColumn.Item1));
				}

				// Writer row ii matches parser row ii + 1, so writer row 0 reads parser row 1.
				for (int ii = 0; ii < depthColumnWriter.RowCount; ii++)
				{
					if (rowInBorehole(ii + 1))
					{
						// The writer decides whether a row is usable. When it returns false, that
						// row's data cells are skipped as well.
						if (!depthColumnWriter.WriteValuesForRow(ii))
						{
							continue;
						}

						foreach (var col in potentialDataColumns)
						{
							// Missing cells are written as empty fields, so every line keeps the
							// same number of commas as the heading.
							var cellValue = result.CsvParser.ValueFor(col.Column.Item1, ii + 1) ?? "";
							sb.Append("," + cellValue);
						}

						sb.AppendLine();
					}
				}

				return sb.ToString();
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// The borehole parameter is not used. The ids come from Init, and each call makes a new
		/// GUID.
		/// </summary>
		private ImportedReport GetImportedReport(ImportReportContext result, BoreholeInfo borehole)
		{
			return new ImportedReport
			{
				Id = Guid.NewGuid().ToString(),
				Name = result.ReportName,
				BoreholeId = _boreholeId,
				ProjectId = _projectId,
				Type = result.ReportType,
				Description = result.ReportDescription,
			};
		}

		/// <summary>
		/// This check builds the full preview text for the first borehole just to learn whether it
		/// is non-blank.
		/// </summary>
		public static bool CanActivateStep(ImportReportContext result)
		{
			if (result.DepthColumnWriter == null)
			{
				return false;
			}

			var BoreholeToPreview = result.Boreholes.FirstOrDefault();

			if (BoreholeToPreview == null)
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(GetReportData(result, BoreholeToPreview)))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The step opens only if the depth-column, data-column and preview checks all pass.
		/// </summary>
		public override bool CanActivate(ImportReportContext result)
        {
            return DepthColumnSelectionViewModel.CanActivateStep(result) &&
                DataColumnSelectionViewModel.CanActivateStep(result) &&
                PreviewViewModel.CanActivateStep(result);
        }

        protected override void Update(AppState state)
		{
		}

        public ObservableCollection<ReportGraphTypeModel> GraphTypes => (PreviewReport as BaseReportViewModel)?.GraphTypes;

        public ReportGraphTypeModel SelectedGraphType
        {
            get
            {
				var baseReportViewModel = PreviewReport as BaseReportViewModel;
				if (baseReportViewModel == null)
				{
					return null;
				}

				return baseReportViewModel.SelectedGraphType;
			}

			set
			{
				// The comparison reads through the getter, so setting null while no base report is
				// shown is a no-op.
				if (object.Equals(SelectedGraphType, value))
				{
					return;
				}

				var baseReportViewModel = PreviewReport as BaseReportViewModel;
				if (baseReportViewModel != null)
				{
					baseReportViewModel.SelectedGraphType = value;
				}
				RaisePropertyChanged(() => SelectedGraphType);
				RaisePropertyChanged(nameof(SelectedGraphType));
			}
        } 

        public bool IsGraphTypeSelectDialogOpen
        {
            get { return _isGraphTypeSelectDialogOpen; }
            set
            {
                if (_isGraphTypeSelectDialogOpen == value)
                {
                    return;
                }

                _isGraphTypeSelectDialogOpen = value;
                RaisePropertyChanged(nameof(IsGraphTypeSelectDialogOpen));
            }
        } 

        public bool CanShowGraphTypeSelectDialog
        {
            get
            {
				// The dialog is offered only while a BaseReportViewModel is the preview, because
				// graph types come only from that type.
				return _canShowGraphTypeSelectDialog && PreviewReport is BaseReportViewModel;
			}
        }
    }
}
