/*
 * Async Redux-style action that writes the project's used mineral groups to a CSV file under the
 * environment's export location, then opens the destination folder. Execute reports progress as a
 * Started message followed by Success or Failure. The outer Export builds the CSV text, the inner
 * Export writes it, and the name helpers derive the folder and file names from the project name.
 */
using IXTADOR.Shared.Services.Files;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;
using MvvmCross.Plugins.File;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.PlatformSpecific;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class ExportClassificationDataAsCsv : AsyncAction<AppState>
    {
        public const string Type = "ExportClassificationDataAsCsv";

        private readonly string _projectId;
        private readonly IEnvironment _environment;
        private readonly IMvxFileStore _fileStore;

        public ExportClassificationDataAsCsv(
            string projectId,
            IEnvironment environment,
            IMvxFileStore fileStore
        ) : base(Type)
        {
            _projectId = projectId;
            _environment = environment;
            _fileStore = fileStore;
        }

        /// <summary>
        /// Started is dispatched outside the try, so it always comes before exactly one Success or
        /// Failure. Any exception from the state lookup, conversion, writing or opening is caught
        /// and sent as Failure rather than propagated.
        /// </summary>
        public async override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new ExportClassificationDataAsCsvStarted(_projectId));

            try
            {
                var project = getState().GetProject(_projectId);

                var path = await Export(project);

                // The reported path is the folder returned by the inner Export, not the CSV file's
                // full name.
                dispatch(new ExportClassificationDataAsCsvSuccess(_projectId, path));
            }
            catch (Exception exception)
            {
                dispatch(new ExportClassificationDataAsCsvFailure(_projectId, exception));
            }
        }

        private async Task<string> Export(ProjectState project)
        {
            var csv = ConvertToCsv(project.SpectralClassification.EditableUsedMineralGroups.Object);

            var result = await Export(csv, project);

            if (result != null)
            {
                _environment.Open(result);
            }

            return result;
        }
#pragma warning disable 1998
        /// <summary>
        /// Runs synchronously despite being async, which is why warning 1998 is disabled around it.
        /// The folder is ensured before the write so that a first export for a project has
        /// somewhere to write.
        /// </summary>
        private async Task<string> Export(string csv, ProjectState project)
        {
            var path = GetDestinationPath(project.Name);
            var fileName = GetFileName(project.Name);

            _fileStore.EnsureFolderExists(path);
            _fileStore.WriteFile(path + "\\" + fileName, csv);

            return path;
        }
#pragma warning restore 1998


        private string GetDestinationPath(string projectName)
        {
            // Example: project "Site A (LR)" gives ExportLocation\Site A\Mineral_Interpretation.
            // The removal applies to the whole string, including the export location.
            return (_environment.ExportLocation + "\\" + projectName + "\\Mineral_Interpretation")
                .Replace(" (LR)", "");
        }

        private static string GetFileName(string projectName)
        {
            var ext = "csv";
            // For "Site A (LR)" this gives Site_A_Mineral_Interpretation_Colours.csv. " (LR)" is
            // removed before spaces become underscores, so its leading space still matches.
            return (projectName + " Mineral Interpretation Colours." + ext).Replace(" (LR)", "").Replace(" ", "_");
        }

        private static string ConvertToCsv(IEnumerable<EditableUsedMineralGroupModel> minerals)
        {
            var models = new List<MineralCsvModel>();

            // Rows are written in title order, not the collection's own order.
            foreach (var mineral in minerals.OrderBy(x => x.Title))
            {
                models.Add(mineral.ToCsvModel());
            }

            return CsvConverter.SerializeObjects(models, ',', true);
        }

    }
}
