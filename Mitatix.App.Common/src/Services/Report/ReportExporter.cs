/*
 * Writes borehole reports, imported lithology reports, core logs and boundary views as CSV files
 * under the environment's export location, in folders per project, borehole, product or view, and
 * then opens the folder. Each export first resolves the project and borehole from the store's
 * current application state. Single-item exports return null when a lookup fails, while batch
 * exports skip the item, stop quietly or throw. Report text comes from the CSV report retriever or
 * from a file on disk, is depth-sorted and run through a formatter pipeline where the overload
 * does so, and replaces any file of the same name. Some exports also hand legend items to the
 * print view, and boundary exports poll a data provider before building rows.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.BoundaryData;
using Mitatix.App.Common.Components.Lithology;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Report.ReportFormatters;
using MvvmCross.Plugins.File;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Lithology;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Services.Caching;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Services.Report
{
	/// <summary>
	/// Serves both report and lithology exports and keeps no state beyond the injected services, so
	/// every call reads the store's state afresh.
	/// </summary>
	public class ReportExporter :
		IReportExporter,
		ILithologyExporter
	{
		public ReportExporter(
			ICsvReportRetriever reportRetriver,
			IMvxFileStore fileStore,
			IEnvironment environment,
			IPrintView printView,
			IStore<AppState> store)
		{
			_reportRetriever = reportRetriver;
			_fileStore = fileStore;
			_environment = environment;
			_printView = printView;
			_store = store;
		}

		/// <summary>
		/// Used for time stamps in file names. hh is the 12-hour clock with no AM/PM marker, so the
		/// time part of 14:05:09 becomes 020509, the same as for 02:05:09.
		/// </summary>
		private const string DateFormatString = "yyyyMMdd_hhmmss";

		private IEnvironment _environment;
		private IMvxFileStore _fileStore;
		private IPrintView _printView;
		private ICsvReportRetriever _reportRetriever;
		private IStore<AppState> _store;

		/// <summary>
		/// Exports one borehole report found by the model's file key. The selector returns a pair
		/// of project id and borehole state, and a missing borehole, project or report text returns
		/// null with nothing written. Unlike the params overload, the text is not depth-sorted and
		/// the pipeline is always applied, so it must not be null.
		/// </summary>
		public async Task<string> Export(BoreholeReportModel boreholeReportModel,
			ReportFormatterPipeLine pipeLine)
		{
			var boreholeInfo = AppStateSelectors.GetProjectIdAndBoreholeState(_store.State, boreholeReportModel.BoreholeId);
			var borehole = boreholeInfo?.Item2;

			if (borehole == null)
			{
				return null;
			}

			var project = AppStateSelectors.GetProject(_store.State, boreholeInfo.Item1);

			if (project == null)
			{
				return null;
			}

			string boreholeReport = await _reportRetriever.ForBoreholeToBeExported(boreholeReportModel.AsFileKey, borehole.Name);

			if (boreholeReport == null)
			{
				return null;
			}

			boreholeReport = pipeLine.Process(boreholeReport);

			// The folder is ExportLocation\Project\Borehole\SensorTitle. Example: interval A,
			// borehole BH1, alias x:y and sensor S give (A)_BH1_x_y_S.csv. The file name is built
			// from this raw path, and only the value returned by ConfirmPathExists is opened and
			// returned.
			string exportLocation = _environment.ExportLocation + "\\" + project.Name + "\\" + borehole.Name + "\\" + boreholeReportModel.File.SensorTitle;
			string fileName = exportLocation + "\\"
							  + IntervalFriendlyName(boreholeReportModel.IntervalTitle) + borehole.Name
							  + "_" + FileFriendlyName(boreholeReportModel.AliasName)
							  + "_" + FileFriendlyName(boreholeReportModel.File.SensorTitle) + ".csv";

			exportLocation = _environment.ConfirmPathExists(exportLocation);

			// Any file with the same name is deleted first, so the new export replaces it.
			if (_fileStore.Exists(fileName))
			{
				_fileStore.DeleteFile(fileName);
			}

			_fileStore.WriteFile(fileName, boreholeReport);
			// The folder is opened for the user, and its path is the method's result.
			_environment.Open(exportLocation);
			return exportLocation;
		}

		/// <summary>
		/// Same flow as the model-based overload, but keyed by the request's file key and sensor.
		/// Rows are depth-sorted before formatting, the pipeline is optional, and a mineral legend
		/// is written next to the CSV.
		/// </summary>
		public async Task<string> Export(ReportExportRequestParams exportParams)
		{
			var boreholeInfo = AppStateSelectors.GetProjectIdAndBoreholeState(_store.State, exportParams.BoreholeId);
			var borehole = boreholeInfo?.Item2;
			
			if (borehole == null)
			{
				return null;
			}

			var project = AppStateSelectors.GetProject(_store.State, boreholeInfo.Item1);

			if (project == null)
			{
				return null;
			}

			var boreholeReport = await _reportRetriever.ForBoreholeToBeExported(exportParams.FileKey, borehole.Name);

			if (boreholeReport == null)
			{
				return null;
			}
			
			// Rows are ordered using the named depth columns before any formatter runs, so the
			// formatters receive sorted text.
			boreholeReport = IXTADOR.Shared.Services.Report.CsvSorter.SortCsvByColumn(boreholeReport, 
				"Depth",
				"ToDepth",
				"FromDepth");

			if (exportParams.FormatterPipeLine != null)
			{
				boreholeReport = exportParams.FormatterPipeLine.Process(boreholeReport);
			}

			string exportLocation = _environment.ExportLocation + "\\" + project.Name + "\\" + borehole.Name + "\\" + exportParams.Sensor.GetDescription();
			// Here the folder is confirmed before the file name is built, so the name starts from
			// the returned path.
			exportLocation = _environment.ConfirmPathExists(exportLocation);

			string fileName = exportLocation + "\\"
							  + IntervalFriendlyName(exportParams.IntervalName) + borehole.Name
							  + "_" + FileFriendlyName(exportParams.Name)
							  + "_" + FileFriendlyName(exportParams.Sensor.GetDescription()) + ".csv";

			if (_fileStore.Exists(fileName))
			{
				_fileStore.DeleteFile(fileName);
			}

			_fileStore.WriteFile(fileName, boreholeReport);
			_environment.Open(exportLocation);

			// The legend name matches the CSV name plus _Legend, but the report name is used as
			// given rather than passed through FileFriendlyName.
			var legendFileName = IntervalFriendlyName(exportParams.IntervalName) + 
			                     borehole.Name + 
			                     "_" + exportParams.Name + 
			                     "_" + FileFriendlyName(exportParams.Sensor.GetDescription()) +
			                     "_Legend";

			// The CSV is written and the folder opened before the print view gets the legend
			// items, the folder and the base name.
			_printView.ExportMineralLegend(exportParams.LegendItems, exportLocation, legendFileName);

			return exportLocation;
		}

		/// <summary>
		/// Exports one imported report, reading it from its stored path instead of using the report
		/// retriever. The sensor folder is always the LithologyData description, no interval prefix
		/// is added, and a fixed pipeline normalises line endings and turns nulls into empty
		/// strings.
		/// </summary>
		public async Task<string> ExportImportedReport(
			ImportedReport importedReport,
			List<IMineralColour> legendItems)
		{
			var boreholeInfo = AppStateSelectors.GetProjectIdAndBoreholeState(_store.State, importedReport.BoreholeId);
			var borehole = boreholeInfo?.Item2;

			if (borehole == null)
			{
				return null;
			}

			var project = AppStateSelectors.GetProject(_store.State, boreholeInfo.Item1);

			if (project == null)
			{
				return null;
			}
			
			var sensorName = ((Sensor) Sensor.LithologyData).GetDescription();

			var file = new FileOnDisk(_fileStore, importedReport.Path);
			var boreholeReport = await file.ReadAsString();

			if (boreholeReport == null)
			{
				return null;
			}

			boreholeReport = IXTADOR.Shared.Services.Report.CsvSorter.SortCsvByColumn(boreholeReport,
				"Depth",
				"ToDepth",
				"FromDepth");

			// Only these two formatters are applied to imported reports, whatever formatting the
			// caller uses elsewhere.
			var pipeLine = new ReportFormatterPipeLine();
			pipeLine.RegisterFormatter(new LineEndingNormalizerFormatter());
			pipeLine.RegisterFormatter(new NullToEmptyStringReportFormatter());

			boreholeReport = pipeLine.Process(boreholeReport);

			string exportLocation = _environment.ExportLocation + "\\" + project.Name + "\\" + borehole.Name + "\\" + sensorName;
			string fileName = exportLocation + "\\"
						   + borehole.Name
						   + "_" + FileFriendlyName(importedReport.Name)
						   + "_" + FileFriendlyName(sensorName) + ".csv";

			exportLocation = _environment.ConfirmPathExists(exportLocation);

			if (_fileStore.Exists(fileName))
			{
				_fileStore.DeleteFile(fileName);
			}

			_fileStore.WriteFile(fileName, boreholeReport);
			_environment.Open(exportLocation);

			var legendFileName = borehole.Name +
			                     "_" + importedReport.Name + 
			                     "_" + FileFriendlyName(sensorName) +
			                     "_Legend";

			_printView.ExportMineralLegend(legendItems, exportLocation, legendFileName);

			return exportLocation;
		}

		/// <summary>
		/// Batch form of ExportImportedReport. Every file goes into a single ImportedReports folder
		/// under the export location, with no project or borehole subfolders. A report whose
		/// borehole, project or file text cannot be found is skipped. The folder is opened once
		/// after the loop, even if nothing was written.
		/// </summary>
		public async Task<string> ExportImportedReports(
			IEnumerable<ImportedReport> importedReports,
			List<IMineralColour> legendItems)
		{
			var exportLocation = _environment.ExportLocation + "\\ImportedReports";
			exportLocation = _environment.ConfirmPathExists(exportLocation);

			// One pipeline instance is built once and reused for every report in the loop.
			var pipeLine = new ReportFormatterPipeLine();
			pipeLine.RegisterFormatter(new LineEndingNormalizerFormatter());
			pipeLine.RegisterFormatter(new NullToEmptyStringReportFormatter());

			foreach (var importedReport in importedReports)
			{
				var boreholeInfo = AppStateSelectors.GetProjectIdAndBoreholeState(_store.State, importedReport.BoreholeId);
				var borehole = boreholeInfo?.Item2;

				if (borehole == null)
				{
					continue;
				}

				var project = AppStateSelectors.GetProject(_store.State, boreholeInfo.Item1);

				if (project == null)
				{
					continue;
				}

				var sensorName = ((Sensor) Sensor.LithologyData).GetDescription();

				var file = new FileOnDisk(_fileStore, importedReport.Path);
				var boreholeReport = await file.ReadAsString();

				if (boreholeReport == null)
				{
					continue;
				}

				boreholeReport = IXTADOR.Shared.Services.Report.CsvSorter.SortCsvByColumn(boreholeReport,
					"Depth",
					"ToDepth",
					"FromDepth");

				boreholeReport = pipeLine.Process(boreholeReport);

				// The name carries no interval or project, so two reports with the same borehole
				// and report name map to one file, and the later one in the sequence replaces the
				// earlier.
				string fileName = exportLocation + "\\"
				                  + borehole.Name
				                  + "_" + FileFriendlyName(importedReport.Name)
				                  + "_" + FileFriendlyName(sensorName) + ".csv";

				if (_fileStore.Exists(fileName))
				{
					_fileStore.DeleteFile(fileName);
				}

				_fileStore.WriteFile(fileName, boreholeReport);
			}

			_environment.Open(exportLocation);
			return exportLocation;
		}

		/// <summary>
		/// Exports the report of every borehole listed for one product and interval of a project.
		/// The product dictionary entry for fileTypeId holds borehole infos per interval. Only
		/// infos with a file group id, a file id and the given sensor are exported. If the product
		/// or the interval is absent, nothing is written and no folder is opened.
		/// </summary>
		public async Task Export(string projectId,
			Sensor sensor,
			string fileTypeId,
			string interval,
			ReportFormatterPipeLine pipeLine,
			List<IMineralColour> legendItems)
		{
			var project = AppStateSelectors.GetProject(_store.State, projectId);

			var projectReport = project.ProjectReportStatus;

			if (projectReport.ProductDictionary != null
				&& projectReport.ProductDictionary.ContainsKey(fileTypeId))
			{
				var reportInfo = projectReport.ProductDictionary[fileTypeId];
				if (projectReport.ProductDictionary[fileTypeId].Intervals.ContainsKey(interval))
				{
					var boreHoleInfoList = projectReport.ProductDictionary[fileTypeId].Intervals[interval];
					string exportLocation = _environment.ExportLocation + "\\" + project.Name + "\\" + FileFriendlyName(reportInfo.Name) + "\\" + sensor.GetDescription();
					exportLocation = _environment.ConfirmPathExists(exportLocation);

					foreach (var boreHoleInfo in boreHoleInfoList.Where(
						x => !string.IsNullOrEmpty(x.FileGroupId) && !string.IsNullOrEmpty(x.FileId) &&
							x.SensorId == sensor))
					{
						// Falls back to the raw borehole id when the project has no borehole with
						// that id, so the file name still identifies it.
						string borehole = boreHoleInfo.BoreholeId;
						if (project.Boreholes.ContainsKey(boreHoleInfo.BoreholeId))
						{
							borehole = project.Boreholes[boreHoleInfo.BoreholeId].Name;
						}

						// Reports are fetched one at a time, and each is awaited before the next
						// is requested.
						var report = await _reportRetriever.ForBoreholeToBeExported(boreHoleInfo, borehole);
						report = pipeLine.Process(report);

						// The interval is inserted as given, without cleaning. Example: interval
						// 10m, borehole BH1, product Gold (Au) and sensor S give (10m)_BH1_Gold
						// _Au_S.csv, keeping the space.
						string fileName = exportLocation + "\\"
							+ "(" + interval + ")_"
							+ borehole + "_" + FileFriendlyName(reportInfo.Name)
							+ "_" + FileFriendlyName(sensor.GetDescription()) + ".csv";

						if (_fileStore.Exists(fileName))
						{
							_fileStore.DeleteFile(fileName);
						}

						_fileStore.WriteFile(fileName, report);
					}

					// The folder is opened only inside the interval branch, once all files are
					// written.
					_environment.Open(exportLocation);
				}
			}
		}

		/// <summary>
		/// Like the previous overload, but limited to the given borehole ids. File names carry the
		/// report's modified time instead of the product and sensor, and no legend is involved.
		/// </summary>
		public async Task Export(string projectId,
			string fileTypeId,
			string interval,
			Sensor sensor,
			IEnumerable<string> boreholeIds,
			ReportFormatterPipeLine pipeline)
		{
			var project = AppStateSelectors.GetProject(_store.State, projectId);

			var projectReport = project.ProjectReportStatus;

			// As in the overload above, a missing ProductDictionary exports nothing.
			if (projectReport.ProductDictionary == null || !projectReport.ProductDictionary.ContainsKey(fileTypeId))
			{
				return;
			}

			var reportInfo = projectReport.ProductDictionary[fileTypeId];

			if (!projectReport.ProductDictionary[fileTypeId].Intervals.ContainsKey(interval))
			{
				return;
			}

			var boreHoleInfoList = projectReport.ProductDictionary[fileTypeId].Intervals[interval];
			string exportLocation = _environment.ExportLocation + "\\" + project.Name + "\\" + FileFriendlyName(reportInfo.Name) + "\\" + sensor.GetDescription();
			exportLocation = _environment.ConfirmPathExists(exportLocation);

			// Contains is checked against boreholeIds for each candidate info, so only listed
			// boreholes are exported.
			foreach (var boreHoleInfo in boreHoleInfoList.Where(
				x => !string.IsNullOrEmpty(x.FileGroupId) 
					&& !string.IsNullOrEmpty(x.FileId) 
					&& x.SensorId == sensor
					&& boreholeIds.Contains(x.BoreholeId)))
			{
				var borehole = boreHoleInfo.BoreholeId;
				if (project.Boreholes.ContainsKey(boreHoleInfo.BoreholeId))
				{
					borehole = project.Boreholes[boreHoleInfo.BoreholeId].Name;
				}

				var report = await _reportRetriever.ForBoreholeToBeExported(boreHoleInfo, borehole);
				report = pipeline.Process(report);

				// There is no underscore after the interval here. Interval 10m, borehole BH1 and a
				// modified time of 14:05:09 give (10m)BH1_, then the date, then _020509.csv.
				string fileName = exportLocation + "\\"
					+ "(" + interval + ")"
					+ borehole + "_" + boreHoleInfo.DateModified.ToString(DateFormatString) + ".csv";

				if (_fileStore.Exists(fileName))
				{
					_fileStore.DeleteFile(fileName);
				}

				_fileStore.WriteFile(fileName, report);
			}

			_environment.Open(exportLocation);
		}

		/// <summary>
		/// Builds one CSV per core log from its entries, using the first info's name and type for
		/// the whole batch. Rock type ids are resolved against that type's lookup items for the
		/// project. Entries with no rock type, or with one not found, are left out. An empty
		/// sequence or an unknown type key writes nothing.
		/// </summary>
		public async Task Export(string projectId, IEnumerable<CoreLogInfo> coreLogInfos)
		{
			var project = AppStateSelectors.GetProject(_store.State, projectId);

			// The read model is resolved from the MvvmCross container when the method is called,
			// not injected.
			var coreLogReadModel = Mvx.Resolve<ICoreLogReadModel>();
			var coreLogInfo = coreLogInfos.FirstOrDefault();

			if (coreLogInfo == null)
			{
				return;
			}

			var logName = coreLogInfo.Name;

			var coreLogType = _store.State.CoreLogState.CoreLogTypes.ContainsKey(coreLogInfo.TypeKey)
				? _store.State.CoreLogState.CoreLogTypes[coreLogInfo.TypeKey]
				: null;

			if (coreLogType == null)
			{
				return;
			}

			var lookupItems = coreLogType.GetItemsFor(projectId);
			// ToDictionary throws if two lookup items share an _id.
			var itemDict = lookupItems.ToDictionary(x => x._id);

			// The path ends with a separator, so file names are appended to it directly.
			string exportLocation = _environment.ExportLocation + "\\"
				+ FileFriendlyName(project.Name) + "\\"
				+ FileFriendlyName(logName) + "\\";

			foreach (var currentCoreLogInfo in coreLogInfos)
			{
				var borehole = project.Boreholes.ContainsKey(currentCoreLogInfo.BoreholeId)
					? project.Boreholes[currentCoreLogInfo.BoreholeId].Name
					: currentCoreLogInfo.BoreholeId;

				var coreLog = await coreLogReadModel.GetCoreLog(project.ClientId, projectId, currentCoreLogInfo.BoreholeId, currentCoreLogInfo._id);

				var sb = new StringBuilder();
				sb.Append("Borehole,From Depth,To Depth,Short Code,Lithology,Description");
				sb.AppendLine();

				foreach (var entry in coreLog.Entries)
				{
					if (entry.RockTypeId == null)
					{
						continue;
					}

					var item = itemDict.ContainsKey(entry.RockTypeId) ? itemDict[entry.RockTypeId] : null;

					if (item != null)
					{
						// Commas inside titles and comments become semicolons, so each row keeps
						// six columns. Depths and short codes are written as they are.
						sb.Append($"{borehole},{entry.From},{entry.To},{item.ShortCode},{item.Title?.Replace(",", ";")},{entry.Comment?.Replace(",", ";")}");
						sb.AppendLine();
					}
				}
				// ConfirmPathExists runs on every iteration, and its result is fed back into
				// exportLocation.
				exportLocation = _environment.ConfirmPathExists(exportLocation);

				// Example: borehole BH/1 and log Main give BH_1_Main_ followed by the core log's
				// modified time and .csv.
				string fileName = exportLocation
				                  + FileFriendlyName(borehole)
				                  + "_" + FileFriendlyName(logName) + "_"
				                  + coreLog.DateModified.ToString(DateFormatString) + ".csv";

				if (_fileStore.Exists(fileName))
				{
					_fileStore.DeleteFile(fileName);
				}

				_fileStore.WriteFile(fileName, sb.ToString());
			}

			_environment.Open(exportLocation);
		}

		/// <summary>
		/// Splits on characters that are not wanted in file or folder names and joins the pieces
		/// with underscores. A run of such characters becomes one underscore, and any at the start
		/// or end disappear. Example: a:(b) splits into a and b and becomes a_b. Spaces and dots
		/// are kept, and the input must not be null.
		/// </summary>
		private string FileFriendlyName(string input)
		{
			var invalidChars = new[] {
				'*', '"', '?', '\\', '/', '<', '>', '|', ':', '(', ')', '$'
			};

			var parts = input.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries);

			return string.Join("_", parts);
		}

		/// <summary>
		/// Gives a (name)_ prefix, or an empty string for a null name. An empty name still yields
		/// ()_, and the name is not cleaned.
		/// </summary>
		private string IntervalFriendlyName(string name)
		{
			return (name != null) ? "(" + name + ")_" : "";
		}

		/// <summary>
		/// Exports the boundary view for the borehole currently selected in navigation state into
		/// ExportLocation\Project\Borehole\. Returns null when no project or borehole is selected
		/// or found. Otherwise the folder is opened and returned, even if the provider never
		/// produced data and no file was written.
		/// </summary>
		public async Task<string> Export(BoundaryViewConfig boundaryView)
		{
			var projectId = _store.State.NavigationState.ProjectId;

			if (projectId == null)
			{
				return null;
			}

			var project = AppStateSelectors.GetProject(_store.State, projectId);

			if (project == null)
			{
				return null;
			}

			var boreholeId = _store.State.NavigationState.BoreholeId;

			if (boreholeId == null)
			{
				return null;
			}

			var borehole = AppStateSelectors.GetBorehole(_store.State, _store.State.NavigationState.ProjectId, boreholeId);

			if (borehole == null)
			{
				return null;
			}

			var destPath = _environment.ExportLocation + "\\"
						  + FileFriendlyName(project.Name) + "\\"
						  + FileFriendlyName(borehole.Name) + "\\";

			destPath = _environment.ConfirmPathExists(destPath);

			await ExportBoundaryView(destPath, boundaryView, project, borehole);

			_environment.Open(destPath);
			return destPath;
		}

		/// <summary>
		/// Gets a provider for the view and refreshes it once, then retries up to ten times, one
		/// second apart, until HasData is true. A provider that has data at once is written without
		/// waiting. If data never arrives, the method returns without writing. Rows are sorted by
		/// From depth.
		/// </summary>
		private async Task ExportBoundaryView(string destPath, BoundaryViewConfig boundaryView, ProjectState project, BoreholeState borehole)
		{
			var provider = Mvx.Resolve<IBoundaryDataProviderFactory>().GetProvider(boundaryView, project._id, borehole._id);
			provider.Refresh();

			int attempts = 0;

			while (attempts < 10 && !provider.HasData)
			{
				await Task.Delay(1000);
				provider.Refresh();

				attempts++;
			}

			if (!provider.HasData)
			{
				return;                
			}

			var orderedData = provider.Boundaries.OrderBy(x => x.From).ToList();

			StringBuilder sb = new StringBuilder();

			// Core log views always have Short Code and Lithology columns. Other views include
			// Short Code only when at least one row has a non-empty one, and name the title column
			// Class for geology and Boundary otherwise.
			if (boundaryView.ProviderType == BoundaryDataProviders.CoreLog)
			{
				sb.Append("Borehole,From Depth,To Depth,Short Code,Lithology,Description");
				sb.AppendLine();

				foreach (var item in orderedData)
				{
					sb.Append($"{borehole.Name},{item.From},{item.To},{item.ShortCode},{item.Title?.Replace(",", ";")},{item.Description?.Replace(",", ";")}");
					sb.AppendLine();
				}
			}
			else
			{
				var hasShortCode = orderedData.Any(x => !string.IsNullOrEmpty(x.ShortCode));

				if (boundaryView.ProviderType == BoundaryDataProviders.Geology)
				{
					if (hasShortCode)
					{
						sb.Append("Borehole,From Depth,To Depth,Short Code,Class,Description");
					}
					else
					{
						sb.Append("Borehole,From Depth,To Depth,Class,Description");
					}
				}
				else // generic boundaries
				{
					if (hasShortCode)
					{
						sb.Append("Borehole,From Depth,To Depth,Short Code,Boundary,Description");
					}
					else
					{
						sb.Append("Borehole,From Depth,To Depth,Boundary,Description");
					}
				}
				
				sb.AppendLine();

				foreach (var item in orderedData)
				{
					// When hasShortCode is set, rows without a code get an empty field, so every
					// row matches the header.
					if (hasShortCode)
					{
						sb.Append($"{borehole.Name},{item.From},{item.To},{item.ShortCode},{item.Title?.Replace(",", ";")},{item.Description?.Replace(",", ";")}");
					}
					else
					{
						sb.Append($"{borehole.Name},{item.From},{item.To},{item.Title?.Replace(",", ";")},{item.Description?.Replace(",", ";")}");
					}
					sb.AppendLine();
				}
			}

			// The time stamp is taken when the file is written, to the second, so two exports of
			// the same view within one second share a name and the later replaces the earlier.
			string fileName = destPath
							  + FileFriendlyName(borehole.Name)
							  + "_" + FileFriendlyName(boundaryView.Title) + "_"
							  + DateTime.Now.ToString(DateFormatString) + ".csv";

			if (_fileStore.Exists(fileName))
			{
				_fileStore.DeleteFile(fileName);
			}

			_fileStore.WriteFile(fileName, sb.ToString());

		}

		/// <summary>
		/// Exports one boundary view for several boreholes of a project into
		/// ExportLocation\Project\ViewTitle\. An unknown borehole id throws and ends the loop,
		/// leaving files already written in place and the folder unopened. Boreholes are handled
		/// one after another, and each can wait about ten seconds for its provider's data.
		/// </summary>
		public async Task Export(string projectId, IEnumerable<string> boreholes, BoundaryViewConfig boundaryView)
		{
			var project = AppStateSelectors.GetProject(_store.State, projectId);
			if (project == null)
			{
				return;
			}

			var destPath = _environment.ExportLocation + "\\"
						  + FileFriendlyName(project.Name) + "\\"
						  + FileFriendlyName(boundaryView.Title) + "\\";

			destPath = _environment.ConfirmPathExists(destPath);

			foreach (var boreholeId in boreholes)
			{
				var borehole = AppStateSelectors.GetBorehole(_store.State, projectId, boreholeId);

				if (borehole == null)
				{
					throw new Exception("Borehole not found " + boreholeId);                    
				}

				await ExportBoundaryView(destPath, boundaryView, project, borehole);

				if (destPath == null)
				{
					throw new Exception("Data not found for borehole " + boreholeId);                    
				}
			}

			_environment.Open(destPath);
		}
	}
}
