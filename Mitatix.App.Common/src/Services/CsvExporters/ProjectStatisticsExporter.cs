/*
 * Turns a list of display columns into a CSV table for one project, writes it to a dated file in a
 * folder named after the project under the export location, and opens that folder. The public
 * Export looks up the project in the app store and converts the columns. It then calls the private
 * overload, which returns the folder path, or null on any write failure.
 */
using IXTADOR.Shared.Services.Files;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Redux;
using MvvmCross.Plugins.File;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.PlatformSpecific;

namespace Mitatix.App.Common.Services.CsvExporters
{
    public class  ProjectStatisticsExporter : IProjectStatisticsExporter
    {
        readonly IEnvironment _environment;
        readonly IMvxFileStore _fileStore;
        readonly IStore<AppState> _store;

        public ProjectStatisticsExporter(IMvxFileStore fileStore, IEnvironment environment, IStore<AppState> store)
        {
            _fileStore = fileStore;
            _environment = environment;
            _store = store;
        }

        /// <summary>
        /// Conversion errors, such as fewer than two columns, are thrown before the write's try
        /// block and reach the caller; a failed write instead yields null and skips opening the
        /// folder.
        /// </summary>
        public async Task<string> Export(string projectId, List<Column> columns)
        {
            var project = _store.State.GetProject(projectId);
            var csv = ConvertToCsv(columns);
            var location = await Export(csv, project);
            if(location != null)
            {
                _environment.Open(location);
            }

            return location;
        }

        private async Task<string> Export(string csv, ProjectState project)
        {
            try
            {
                var folderPath = GetDestinationPath(project.Name);
                var fileName = GetFileName(project.Name);
                var filePath = folderPath + "\\" + fileName;

                _fileStore.EnsureFolderExists(folderPath);

                if (_fileStore.Exists(filePath))
                {
                    _fileStore.DeleteFile(filePath);
                }
                _fileStore.WriteFile(filePath, csv);

                return folderPath;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The " (LR)" tag is removed from the whole path, so a project "North Pit (LR)" exports to
        /// ExportLocation\North Pit.
        /// </summary>
        private string GetDestinationPath(string projectName)
        {
            return (_environment.ExportLocation + @"\" + projectName).Replace(" (LR)", "");
        }

        /// <summary>
        /// For "North Pit (LR)" the result is North_Pit-Information_ followed by today's date in
        /// yyyy-MM-dd form and .csv; the tag is removed before spaces become underscores.
        /// </summary>
        private static string GetFileName(string boreholeName)
        {
            var extension = "csv";
            return (boreholeName + "-Information " + DateTime.Now.ToString("yyyy-MM-dd") + "." + extension).Replace(" (LR)", "").Replace(" ", "_");
        }

        /// <summary>
        /// Builds a row-major table from column-major input: row r holds each column's r-th cell
        /// DisplayString. The first column sets the row count, so every other column needs at least
        /// that many cells. For example, three columns of four cells give four rows of three
        /// values.
        /// </summary>
        private static string ConvertToCsv(List<Column> columns)
        {
            var columnCount = columns.Count;
            if (columnCount < 2)
            {
                throw new ArgumentException("No data to export");
            }
            
            var rowCount = columns[0].Cells.Count;

            var table = new string[rowCount][];
            for (var row = 0; row < rowCount; row++)
            {
                table[row] = new string[columnCount];
                for (var column = 0; column < columnCount; column++)
                {
                    var cell = columns[column].Cells[row];
                    table[row][column] = cell.DisplayString;
                }
            }
            
            return CsvConverter.SerializeArray(table, CsvConverter.Separator);
        }
    }
}
