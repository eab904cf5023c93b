/*
 * Writes CSV templates and bundled example files for borehole data into subfolders of the
 * environment's export location, then opens the folder that holds them. Each template method
 * passes a fixed header row to Export. Export catches failures, reports them through the error
 * notifier and returns null, so the caller skips opening the folder. Each example method reads an
 * embedded resource and passes it to ExportExample, which writes to a separate CsvExample folder
 * and opens that folder itself. Both writers delete any existing file of the same name first, so
 * each export replaces the previous copy.
 */
using System;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Services.CsvExporters
{
    public class ExampleExporter : IExampleExporter
    {
        readonly IEnvironment _environment;
        readonly IMvxFileStore _fileStore;
        readonly IErrorNotifier _errorNotifier;

        /// <summary>
        /// All three dependencies are required; a null argument throws ArgumentNullException before
        /// any field is assigned.
        /// </summary>
        public ExampleExporter(
            IMvxFileStore fileStore,
            IEnvironment environment,
            IErrorNotifier errorNotifier)
        {
            if (fileStore == null)
            {
                throw new ArgumentNullException(nameof(fileStore));
            }
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }
            if (errorNotifier == null)
            {
                throw new ArgumentNullException(nameof(errorNotifier));
            }

            this._fileStore = fileStore;
            this._environment = environment;
            this._errorNotifier = errorNotifier;
        }

        /// <summary>
        /// Writes a header-only template; the folder is opened only when Export returns a path,
        /// which it does only after a successful write.
        /// </summary>
        public void ExportBoundaryReportTemplate()
        {
            var file = "Borehole,From Depth,To Depth,Boundary Class";

            var folder = Export(file, "BoundaryReportTemplate.csv");
            if (folder != null)
            {
                this._environment.Open(folder);
            }
        }

        /// <summary>
        /// Returns the folder path on success, or null after showing an error, so callers use the
        /// result as a success flag. Paths are joined with backslashes, e.g. an export location of
        /// C:\Out and "CoreLogTemplate.csv" give C:\Out\CsvTemplates\CoreLogTemplate.csv.
        /// </summary>
        private string Export(string csv, string fileName)
        {
            var folderPath = _environment.ExportLocation + @"\CsvTemplates";
            var filePath = folderPath + @"\" + fileName;

            try
            {
                _fileStore.EnsureFolderExists(folderPath);

                if (_fileStore.Exists(filePath))
                {
                    _fileStore.DeleteFile(filePath);
                }

                _fileStore.WriteFile(filePath, csv);
                return folderPath;
            }
            catch (UnauthorizedAccessException ex)
            {
                this._errorNotifier.ShowError($"Access denied while exporting file: {ex.Message}",
                "Export Failed");
                return null;
            }
            catch (System.IO.IOException ex)
            {
                // The lower-cased exception text decides the wording: any message mentioning
                // "directory" is treated as a missing export directory and points the user to the
                // export-location setting, while other IO failures get a generic message.
                var message = ex.Message.ToLower().Contains("directory")
                    ? $"Export directory not found: {ex.Message}\nPlease update the directory path in User > Settings > Export files to location."
                    : $"IO error while exporting file: {ex.Message}";

                this._errorNotifier.ShowError(message, "Export Failed");
                return null;
            }
            catch (Exception ex)
            {
                this._errorNotifier.ShowError($"Unexpected error while exporting: {ex.Message}", 
                "Export Failed");
                return null;
            }
        }

        /// <summary>
        /// Unlike Export, this writes to a CsvExample subfolder, opens the folder itself and lets
        /// file-store exceptions reach the caller.
        /// </summary>
        private string ExportExample(string csv, string fileName)
        {
            var folderPath = _environment.ExportLocation + @"\CsvExample";
            var filePath = folderPath + @"\" + fileName;

            _fileStore.EnsureFolderExists(folderPath ?? "");

            if (_fileStore.Exists(filePath))
            {
                _fileStore.DeleteFile(filePath);
            }
            _fileStore.WriteFile(filePath, csv);
            if (folderPath != null)
            {
                this._environment.Open(folderPath);
            }
            return folderPath;
        }

        public void ExportLithologyTemplate()
        {
            var file = "Borehole,From Depth, To Depth,Short Code, Lithology, Description";

            var folder = Export(file, "CoreLogTemplate.csv");
            if (folder != null)
            {
                this._environment.Open(folder);
            }
        }

        public void ExportSingleSeriesTemplate()
        {
            var file = "Borehole,Depth,Series1,Series2,SeriesN";

            var folder = Export(file, "SingleLineReportTemplate.csv");
            if (folder != null)
            {
                this._environment.Open(folder);
            }
        }

        public void ExportStackedSeriesTemplate()
        {
            var file = "Borehole,Depth,Series1,Series2,SeriesN";

            var folder = Export(file, "StackedAreaReportTemplate.csv");
            if (folder != null)
            {
                this._environment.Open(folder);
            }
        }

        public void ExportSingleSeriesExample()
        {
            // The resource text is written unchanged under a different output file name.
            var text = this._environment.ReadResourceFile("Examples.SingleExample.csv");
            ExportExample(text, "SingleSeriesExample.csv");
        }

        public void ExportStackedSeriesExample()
        {
            var text = this._environment.ReadResourceFile("Examples.StackedExample.csv");
            ExportExample(text, "StackedSeriesExample.csv");
        }

        public void ExportLithologyExample()
        {
            var text = this._environment.ReadResourceFile("Examples.LithologyExample.csv");
            ExportExample(text, "LithologyExample.csv");
        }

        public void ExportBoundaryReportExample()
        {
            var text = this._environment.ReadResourceFile("Examples.BoundaryExample.csv");
            ExportExample(text, "BoundaryExample.csv");
        }
    }
}
