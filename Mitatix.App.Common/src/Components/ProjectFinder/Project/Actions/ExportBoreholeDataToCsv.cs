/*
 * Exports the borehole display models handed to the constructor as one CSV table, writes it into a
 * folder named after the project under the environment's export location, and opens that folder.
 * Execute runs as an async Redux-style action: it reads the project from app state, dispatches a
 * started message, builds the rows, writes the file, and dispatches success or failure. The
 * columns come from the first model's named components plus a capture date, followed by one column
 * for each distinct report name, product group title and interval name found across all models,
 * each list sorted. Each data row walks the same lists in the same order, so its cells line up
 * with the header.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Plugins.File;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Actions
{
    public class ExportBoreholeDataToCsv : AsyncAction<AppState>
    {
        public const string Type = "ExportBoreholeDataToCsv";

        /// <summary>
        /// Supplied by the caller; Execute does nothing when it is null or empty, and the order of
        /// entries matters only because the first one defines the component columns.
        /// </summary>
        private List<BoreholeDisplayModel> boreholeDisplayModels;
        private readonly IMvxFileStore _fileStore;
        private readonly IEnvironment _environment;
        /// <summary>
        /// Used only to format capture dates; measurable values are written with the invariant
        /// culture instead.
        /// </summary>
        private readonly CultureInfo _culture;

        private string ProjectId { get; }

        public ExportBoreholeDataToCsv(string projectId, List<BoreholeDisplayModel> boreholeDisplayModels,
            IMvxFileStore fileStore, IEnvironment environment)
            : base(Type)
        {
            ProjectId = projectId;
            this.boreholeDisplayModels = boreholeDisplayModels;
            _fileStore = fileStore;
            _environment = environment;
            // Taken once, when the action is built, so a later culture change does not affect this
            // export.
            _culture = CultureInfo.CurrentCulture;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            var state = getState();

            // When there are no models or the project is not in state, the method returns without
            // dispatching any message.
            if (boreholeDisplayModels != null && boreholeDisplayModels.Any())
            {
                var projectState = state.GetProject(ProjectId);
                if (projectState != null)
                {
                    // Any exception from creating the folder, writing the file or opening the
                    // folder becomes a Failed message after Started was already sent, so it never
                    // escapes Execute.
                    try
                    {
                        dispatch(new ExportBoreholeDataToCsvStarted(ProjectId));

                        // Example: "Site A (north)" splits on the parentheses into "Site A " and
                        // "north", giving the folder name "Site A _north".
                        var folderName = FileFriendlyName(projectState.Name);
                        var destFolderPath = $"{_environment.ExportLocation}\\{folderName}";
                        _environment.ConfirmPathExists(destFolderPath);

                        var csvData = GenerateCsvData();

                        // The file name is fixed, so each export replaces the previous one in the
                        // same project folder.
                        WriteCSVFile(csvData, destFolderPath, $"BoreholeData.csv");

                        _environment.Open(destFolderPath);

                        dispatch(new ExportBoreholeDataToCsvSuccess(ProjectId));
                    }
                    catch (Exception e)
                    {
                        dispatch(new ExportBoreholeDataToCsvFailed(ProjectId, e));
                    }
                }
            }
        }

        private List<List<string>> GenerateCsvData()
        {
            var csvData = new List<List<string>>();

            // FirstOrDefault also returns null when the first entry itself is null; the empty
            // table then makes WriteCSVFile write nothing.
            var firstModel = boreholeDisplayModels.FirstOrDefault();
            if (firstModel == null)
            {
                return csvData;
            }

            // Only the first model decides the component columns: components found only in other
            // models are dropped, and components another model lacks become empty cells.
            var standardComponentNames = GetStandardComponentNames(firstModel);
            var sortedReportNames = CollectUniqueReportNames();
            var sortedProductGroupTitles = CollectUniqueProductGroupTitles();
            var sortedIntervalNames = CollectUniqueIntervalNames();

            var headerRow = BuildHeaderRow(standardComponentNames, sortedReportNames, sortedProductGroupTitles, sortedIntervalNames, firstModel);
            csvData.Add(headerRow);

            // Rows are sorted by borehole name, independent of the order of the input list.
            foreach (var model in boreholeDisplayModels.OrderBy(m => m.Name))
            {
                var dataRow = BuildDataRow(model, standardComponentNames, sortedReportNames, sortedProductGroupTitles, sortedIntervalNames);
                csvData.Add(dataRow);
            }

            return csvData;
        }

        /// <summary>
        /// "Capture Date" is appended after the component names as a pseudo-column that
        /// AddStandardComponentData recognises by this exact text.
        /// </summary>
        private List<string> GetStandardComponentNames(BoreholeDisplayModel sampleModel)
        {
            var componentDictionary = CreateComponentList(sampleModel);
            var standardComponentNames = new List<string>();
            standardComponentNames.AddRange(componentDictionary.Keys);
            standardComponentNames.Add("Capture Date");
            return standardComponentNames;
        }

        /// <summary>
        /// The HashSet removes duplicates and blank names are skipped, so reports named "B", "A",
        /// "B" give the columns ["A", "B"].
        /// </summary>
        private List<string> CollectUniqueReportNames()
        {
            var uniqueReportNames = new HashSet<string>();
            foreach (var model in boreholeDisplayModels)
            {
                if (model.ReportData?.AvailableReports != null)
                {
                    foreach (var report in model.ReportData.AvailableReports)
                    {
                        if (!string.IsNullOrWhiteSpace(report.ReportName))
                        {
                            uniqueReportNames.Add(report.ReportName);
                        }
                    }
                }
            }
            return uniqueReportNames.OrderBy(name => name).ToList();
        }

        /// <summary>
        /// Collects group titles the same way, skipping products with no classification group or a
        /// blank title.
        /// </summary>
        private List<string> CollectUniqueProductGroupTitles()
        {
            var uniqueProductGroupTitles = new HashSet<string>();
            foreach (var model in boreholeDisplayModels)
            {
                if (model.ProductStatusData?.Products != null)
                {
                    foreach (var product in model.ProductStatusData.Products)
                    {
                        if (product.ClassificationGroup != null &&
                            !string.IsNullOrWhiteSpace(product.ClassificationGroup.GROUPTITLE))
                        {
                            uniqueProductGroupTitles.Add(product.ClassificationGroup.GROUPTITLE);
                        }
                    }
                }
            }
            return uniqueProductGroupTitles.OrderBy(title => title).ToList();
        }

        /// <summary>
        /// Reads the same report list as CollectUniqueReportNames, but keys on IntervalName.
        /// </summary>
        private List<string> CollectUniqueIntervalNames()
        {
            var uniqueIntervalNames = new HashSet<string>();
            foreach (var model in boreholeDisplayModels)
            {
                if (model.ReportData?.AvailableReports != null)
                {
                    foreach (var report in model.ReportData.AvailableReports)
                    {
                        if (!string.IsNullOrWhiteSpace(report.IntervalName))
                        {
                            uniqueIntervalNames.Add(report.IntervalName);
                        }
                    }
                }
            }
            return uniqueIntervalNames.OrderBy(name => name).ToList();
        }

        private List<string> BuildHeaderRow(
            List<string> standardComponentNames,
            List<string> sortedReportNames,
            List<string> sortedProductGroupTitles,
            List<string> sortedIntervalNames,
            BoreholeDisplayModel sampleModel)
        {
            // The header width must equal every data row's width: a measurable component takes two
            // columns and every other name takes one.
            var headerRow = new List<string> { "Borehole" };

            var componentDictionary = CreateComponentList(sampleModel);

            foreach (var componentName in standardComponentNames)
            {
                // Example: a measurable component "Depth" gives "Depth (Value)" and "Depth
                // (Unit)", while "Capture Date" is never in the dictionary and gets a single
                // column.
                if (componentDictionary.TryGetValue(componentName, out var component) && component is IMeasurable)
                {
                    headerRow.Add($"{componentName} (Value)");
                    headerRow.Add($"{componentName} (Unit)");
                }
                else
                {
                    headerRow.Add(componentName);
                }
            }

            foreach (var reportName in sortedReportNames)
            {
                headerRow.Add($"Report: {reportName}");
            }

            foreach (var groupTitle in sortedProductGroupTitles)
            {
                headerRow.Add($"Product: {groupTitle}");
            }

            foreach (var intervalName in sortedIntervalNames)
            {
                headerRow.Add($"Interval: {intervalName}");
            }

            return headerRow;
        }

        private List<string> BuildDataRow(
            BoreholeDisplayModel model,
            List<string> standardComponentNames,
            List<string> sortedReportNames,
            List<string> sortedProductGroupTitles,
            List<string> sortedIntervalNames)
        {
            var dataRow = new List<string> { model.Name };

            // These calls must stay in the same order as the header sections: components, reports,
            // products, intervals.
            AddStandardComponentData(dataRow, model, standardComponentNames);
            AddReportCounts(dataRow, model, sortedReportNames);
            AddProductCounts(dataRow, model, sortedProductGroupTitles);
            AddIntervalLineCounts(dataRow, model, sortedIntervalNames);

            return dataRow;
        }

        private void AddStandardComponentData(List<string> row, BoreholeDisplayModel model, List<string> standardComponentNames)
        {
            var componentDictionary = CreateComponentList(model);
            // The sample dictionary tells how many empty cells a component missing from this model
            // needs in order to match the header.
            var sampleComponentDictionary = CreateComponentList(boreholeDisplayModels.FirstOrDefault());

            foreach (var componentName in standardComponentNames)
            {
                if (componentName == "Capture Date")
                {
                    // "g" is the general short date and time pattern of the culture captured at
                    // construction.
                    row.Add(model.CaptureDate.HasValue
                        ? model.CaptureDate.Value.ToString("g", _culture)
                        : string.Empty);
                }
                else if (componentDictionary.TryGetValue(componentName, out var component))
                {
                    // The number of cells written here follows this model's component type, as
                    // chosen by AddComponentData.
                    AddComponentData(row, component);
                }
                else
                {
                    row.Add(string.Empty);
                    // The second empty cell fills the Unit column of a measurable component that
                    // this model lacks.
                    if (sampleComponentDictionary.TryGetValue(componentName, out var sampleComponent) && sampleComponent is IMeasurable)
                    {
                        row.Add(string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Types are tested in order, so a component that implements several interfaces goes to the
        /// first match, with IMeasurable first; any other type yields one empty cell.
        /// </summary>
        private void AddComponentData(List<string> row, object component)
        {
            if (component is IMeasurable)
            {
                AddMeasurableData(row, component as IMeasurable);
            }
            else if (component is ISensorComponent)
            {
                AddSensorComponentData(row, component as ISensorComponent);
            }
            else if (component is ICompletionStatus)
            {
                AddCompletionStatusData(row, component as ICompletionStatus);
            }
            else if (component is IFractionData)
            {
                AddFractionData(row, component as IFractionData);
            }
            else
            {
                row.Add(string.Empty);
            }
        }

        private void AddCompletionStatusData(List<string> row, ICompletionStatus completionStatus)
        {
            if (completionStatus != null)
            {
                // Written as the literal text TRUE or FALSE.
                row.Add(completionStatus.IsComplete ? "TRUE" : "FALSE");
            }
            else
            {
                row.Add(string.Empty);
            }
        }

        private void AddMeasurableData(List<string> row, IMeasurable measurable)
        {
            if (measurable != null)
            {
                // With the invariant culture, a value such as 12.5 stays "12.5" instead of "12,5",
                // whatever the user's culture.
                row.Add(measurable.Value.ToString(CultureInfo.InvariantCulture));
                // A null unit still fills its column with an empty string.
                row.Add(measurable.Unit ?? "");
            }
            else
            {
                row.Add(string.Empty);
                row.Add(string.Empty);
            }
        }

        private void AddSensorComponentData(List<string> row, ISensorComponent sensorComponent)
        {
            if (sensorComponent != null && sensorComponent.Sensors is not null)
            {
                // Null sensors and blank titles are dropped and the rest sorted, so titles "B",
                // null, "A" produce the single cell "A, B".
                var sensorTitles = sensorComponent.Sensors
                    .Where(s => s is not null && !string.IsNullOrWhiteSpace(s.SensorTitle))
                    .Select(s => s.SensorTitle)
                    .OrderBy(s => s);

                if (sensorTitles.Any())
                {
                    row.Add(string.Join(", ", sensorTitles));
                }
                else
                {
                    row.Add(string.Empty);
                }
            }
            else
            {
                row.Add(string.Empty);
            }
        }

        private void AddFractionData(List<string> row, IFractionData fractionData)
        {
            if (fractionData != null)
            {
                // Only the numerator is exported.
                row.Add($"{fractionData.Numerator}");
            }
            else
            {
                row.Add(string.Empty);
            }
        }

        private void AddReportCounts(List<string> row, BoreholeDisplayModel model, List<string> sortedReportNames)
        {
            foreach (var reportName in sortedReportNames)
            {
                // Example: a model with two reports named "Summary" writes 2 under "Report:
                // Summary", and 0 where it has none or no report data.
                var count = model.ReportData?.AvailableReports?.Count(r => r.ReportName == reportName) ?? 0;
                row.Add(count.ToString());
            }
        }

        private void AddProductCounts(List<string> row, BoreholeDisplayModel model, List<string> sortedProductGroupTitles)
        {
            foreach (var productGroupTitle in sortedProductGroupTitles)
            {
                // Products with no classification group never match, because the null-conditional
                // yields null rather than a title.
                var count = model.ProductStatusData?.Products?
                    .Count(p => p.ClassificationGroup?.GROUPTITLE == productGroupTitle) ?? 0;
                row.Add(count.ToString());
            }
        }

        private void AddIntervalLineCounts(List<string> row, BoreholeDisplayModel model, List<string> sortedIntervalNames)
        {
            // The cell holds the largest LineCount among this interval's reports, not a sum:
            // values 10, 25 and an empty count give 25; no reports with a count give 0.
            foreach (var intervalName in sortedIntervalNames)
            {
                var lineCount = 0;
                if (model.ReportData?.AvailableReports != null)
                {
                    var reportsWithInterval = model.ReportData.AvailableReports
                        .Where(r => r.IntervalName == intervalName && r.LineCount.HasValue)
                        .ToList();
                    if (reportsWithInterval.Any())
                    {
                        lineCount = reportsWithInterval.Max(r => r.LineCount.Value);
                    }
                }
                row.Add(lineCount.ToString());
            }
        }

        private void WriteCSVFile(List<List<string>> data, string destPath, string fileName)
        {
            if (data == null || !data.Any())
            {
                return;
            }

            // The table is turned into CSV text by CsvConverter, with a comma as the delimiter.
            string csv = CsvConverter.SerializeArray(data, ',');

            string filePath = $"{destPath}\\{fileName}";
            // Any existing file is deleted first, so the new content replaces it.
            if (_fileStore.Exists(filePath))
            {
                _fileStore.DeleteFile(filePath);
            }
            _fileStore.WriteFile(filePath, csv);
        }

        /// <summary>
        /// Null or empty input becomes "Unknown". Otherwise the listed characters split the text,
        /// empty pieces are dropped and the rest are joined with "_", so "a::b" gives "a_b" and
        /// input made only of these characters gives an empty string.
        /// </summary>
        private string FileFriendlyName(string input)
        {
            if (string.IsNullOrEmpty(input)) return "Unknown";
            var invalids = new char[] { '*', '\"', '?', '\\', '/', '<', '>', '|', ':', '(', ')', '$' };
            var tokens = input.Split(invalids, StringSplitOptions.RemoveEmptyEntries);
            return string.Join("_", tokens);
        }

        /// <summary>
        /// Maps each present part with a non-empty Name to that part under its name, so the keys
        /// are display names, not fixed identifiers. A null model gives an empty map. Two parts
        /// with the same name make Dictionary.Add throw, and inside Execute that turns into a
        /// Failed message.
        /// </summary>
        private Dictionary<string, object> CreateComponentList(BoreholeDisplayModel model)
        {
            if (model == null)
            {
                return new Dictionary<string, object>();
            }

            var components = new Dictionary<string, object>();

            if (model.BoxData != null && !string.IsNullOrEmpty(model.BoxData.Name))
                components.Add(model.BoxData.Name, model.BoxData);
            if (model.BoxMaskData != null && !string.IsNullOrEmpty(model.BoxMaskData.Name))
                components.Add(model.BoxMaskData.Name, model.BoxMaskData);
            if (model.CoreMaskData != null && !string.IsNullOrEmpty(model.CoreMaskData.Name))
                components.Add(model.CoreMaskData.Name, model.CoreMaskData);
            if (model.DepthPointData != null && !string.IsNullOrEmpty(model.DepthPointData.Name))
                components.Add(model.DepthPointData.Name, model.DepthPointData);
            if (model.DepthSegmentData != null && !string.IsNullOrEmpty(model.DepthSegmentData.Name))
                components.Add(model.DepthSegmentData.Name, model.DepthSegmentData);
            if (model.InterpretationCompletedData != null && !string.IsNullOrEmpty(model.InterpretationCompletedData.Name))
                components.Add(model.InterpretationCompletedData.Name, model.InterpretationCompletedData);
            if (model.InterpretationEditedData != null && !string.IsNullOrEmpty(model.InterpretationEditedData.Name))
                components.Add(model.InterpretationEditedData.Name, model.InterpretationEditedData);
            if (model.InterpretationReadyData != null && !string.IsNullOrEmpty(model.InterpretationReadyData.Name))
                components.Add(model.InterpretationReadyData.Name, model.InterpretationReadyData);
            if (model.MineralMapsData != null && !string.IsNullOrEmpty(model.MineralMapsData.Name))
                components.Add(model.MineralMapsData.Name, model.MineralMapsData);
            if (model.DepthData != null && !string.IsNullOrEmpty(model.DepthData.Name))
                components.Add(model.DepthData.Name, model.DepthData);

            return components;
        }
    }
}
