/*
 * Writes a table of telemetry columns to a timestamped CSV file in a fixed "MitaTix" folder under
 * the export location and opens that folder. Export converts the columns first, so invalid input
 * throws before any folder or file is created. It then writes the file and returns the folder
 * path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using MvvmCross.Plugins.File;
using Mitatix.App.Common.Components;
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App.Common.Services.CsvExporters
{
    public class TelemetriesExporter : ITelemetriesExporter
    {
        private readonly IEnvironment _environment;
        private readonly IMvxFileStore _fileStore;

        public TelemetriesExporter(IMvxFileStore fileStore, IEnvironment environment)
        {
            _fileStore = fileStore;
            _environment = environment;
        }

        public async Task<string> Export(List<Column> columns)
        {
            var csv = ConvertToCsv(columns);
            var path = await Export(csv).ConfigureAwait(false);
            if (path != null)
            {
                _environment.Open(path);
            }
            return path;
        }

        private async Task<string> Export(string csv)
        {
            var dest = GetDestinationPath();
            var file = GetFileName();

            var exportPath = $"{dest}\\{file}";

            _fileStore.EnsureFolderExists(dest);
            // Delete the file if it already exists
            if (_fileStore.Exists(exportPath))
            {
                // Names only go down to the minute, so a second export within the same minute
                // replaces the earlier file.
                _fileStore.DeleteFile(exportPath);
            }
            _fileStore.WriteFile(exportPath, csv);

            return dest;
        }

        private string GetDestinationPath()
        {
            // Only the export location can contain " (LR)" here, since the fixed folder name does
            // not.
            return $"{_environment.ExportLocation}\\MitaTix".Replace(" (LR)", "");
        }

        private static string GetFileName()
        {
            const string extension = "csv";
            // Uses local time. An export at 14:05 on a given day gives "Telemetry-Logs yyyy-MM-dd
            // 1405.csv" with that day's date.
            var dateTime = DateTime.Now.ToString("yyyy-MM-dd HHmm");
            return $"Telemetry-Logs {dateTime}.{extension}";
        }

        private static string ConvertToCsv(List<Column> columns)
        {
            var columnCount = columns.Count;
            // Fewer than two columns is rejected, so a single column cannot be exported.
            if (columnCount < 2)
            {
                throw new System.ArgumentException("No data to export");
            }
            // The row count comes from the first column. Every other column must have at least as
            // many cells, or the indexing below goes out of range, and any extra cells are
            // dropped.
            var rowCount = columns[0].Cells.Count;

            // Transposes columns into rows: for example, 3 columns of 4 cells become 4 rows of 3
            // strings, written with no separate header row.
            var dataArray = new string[rowCount][];

            for (var i = 0; i < rowCount; i++)
            {
                dataArray[i] = new string[columnCount];
                for (var j = 0; j < columnCount; j++)
                {
                    dataArray[i][j] = columns[j].Cells[i].DisplayString;
                }
            }

            return CsvConverter.SerializeArray(dataArray, CsvConverter.Separator);
        }
    }
}
