/*
 * Builds one boundary report for a single borehole of a project, attaches it to the report
 * collection held by the context, and reports the outcome through an optional callback. Execute
 * looks up the project and hands everything to Import, which branches on whether the collection is
 * private. For a private collection, the report is written to the file store and added to state.
 * It then replaces any earlier report on the same borehole and is added to the collection. For a
 * non-private collection, the report data is instead sent as an upload message keyed by borehole
 * id.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
    using Mitatix.App.Common.Components.ReportManagement;
    using Mitatix.App.Common.Components.ReportManagement.Actions;
    using Mitatix.App.Common.Components.ReportManagement.Imports;
    using Mitatix.App.Common.Components.ReportManagement.Messages;
    using Mitatix.App.Common.Redux;
    using IXTADOR.Shared.Services.BoreholeMetadataService;
    using IXTADOR.Shared.Services.Report;
    using MvvmCross.Plugins.File;

    public class CreateNewBoundaryReportAction : AsyncAction<AppState>
    {
        public const string Type = nameof(CreateNewBoundaryReportAction);

        /// <summary>
        /// Supplies the project id, borehole id, report name, description, type, data and target
        /// collection used throughout the import.
        /// </summary>
        private readonly ConstructedReportContext result;
        private readonly IMvxFileStore fileStore;
        private readonly Action<IEnumerable<ImportedReport>, Exception> callback;
        /// <summary>
        /// Optional; when null, GetImportedReport asks the context for a construction instead.
        /// </summary>
        private ReportConstruction construction;

        public CreateNewBoundaryReportAction(ConstructedReportContext result, IMvxFileStore fileStore, ReportConstruction construction = null, Action<IEnumerable<ImportedReport>, Exception> callback = null)
            : base(Type)
        {
            this.result = result;
            this.fileStore = fileStore;
            this.callback = callback;
            this.construction = construction;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            var project = AppStateSelectors.GetProject(getState(), this.result.ProjectId);

            try
            {
                // Exceptions thrown by Import reach the callback with a null report list instead
                // of escaping Execute.
                Import(this.result, project, this.fileStore, dispatch, this.callback, this.construction);
            }
            catch (Exception ex)
            {
                this.callback?.Invoke(null, ex);
            }
        }

        private static string GetReportData(ConstructedReportContext result)
        {
            return result.GetReportData();
        }

        private static ImportedReport GetImportedReport(ConstructedReportContext result, BoreholeInfo borehole, ReportConstruction construction)
        {
            // A supplied construction wins; otherwise it is taken from the context on every call
            // that lacks one.
            if (construction == null)
            {
                construction = result.GetReportConstruction();
            }

            // Each call gets a fresh GUID id, so two imports for the same borehole produce two
            // distinct reports.
            return new ConstructedReport
            {
                Id = Guid.NewGuid().ToString(),
                Name = result.ReportName,
                Description = result.ReportDescription,
                BoreholeId = borehole.BoreholeId,
                ProjectId = result.ProjectId,
                Type = result.ReportType,
                Construction = construction,
            };
        }

        private static void Import(ConstructedReportContext result, ProjectState project, IMvxFileStore fileStore, Action<Message> Dispatch, Action<IEnumerable<ImportedReport>, Exception> callback, ReportConstruction construction)
        {
            var clientId = project.ClientId;
            var importedReports = new List<ImportedReport>();

            var boreholes = project.Boreholes.Values.Where(x => x._id == result.BoreholeId).Select(x => new BoreholeInfo(x._id, x.Name)).ToArray();
            // First throws when no borehole in the project matches the context's id, and that
            // exception ends up in the callback via Execute's catch.
            var borehole = boreholes.First();

            var externalReportCollection = result.ExternalReportCollection;

            if (externalReportCollection.IsPrivate)
            {
                // While we are creating the boundaries we are still working with the private collection and all of the boundaries associated with it.

                var reportsInCollection = new List<ImportedReport>();
                // A collection with no entry in the project's groups leaves this list empty, so no
                // earlier boundary is found. The ToList copy is taken before any dispatch below.
                if (project.ImportedReportsByGroup.ContainsKey(externalReportCollection._id))
                {
                    reportsInCollection = project.ImportedReportsByGroup[externalReportCollection._id].ToList();
                }

                var reportData = GetReportData(result);
                var report = GetImportedReport(result, borehole, construction);
                // The collection takes on the new report's construction and description so the two
                // stay in step.
                if (report is ConstructedReport)
                {
                    var constructedReport = report as ConstructedReport;
                    externalReportCollection.Construction = constructedReport.Construction;
                    externalReportCollection.Description = constructedReport.Description;
                }

                // The folder is ensured before the write so WriteFile has somewhere to put the
                // report data.
                fileStore.EnsureFolderExists("Mitatix/ImportedReports/");
                fileStore.WriteFile(report.Path, reportData);

                importedReports.Add(report);
                Dispatch(new AddImportedReport(report));

                // Only the first earlier report for this borehole is looked up. The new report has
                // already been written and added before that one is deleted.
                var existingBoundary = reportsInCollection.FirstOrDefault(x => x.BoreholeId == borehole.BoreholeId);

                if (existingBoundary != null)
                {
                    Dispatch(new DeleteImportedReport(existingBoundary, fileStore));
                }

                // importedReports holds just the new report at this point.
                var addReportsToCollection = new AddReportsToExternalReportCollection(externalReportCollection, importedReports);
                Dispatch(addReportsToCollection);

                callback?.Invoke(importedReports, null);
            }
            else
            {
                // While we are creating the boundaries we are creating additional reports and uploading them to the ExternalReportCollection.

                var reportData = GetReportData(result);

                // Maps borehole id to report data; with this single entry, one boundary is
                // uploaded.
                var boreholeBoundaries = new Dictionary<string, string>();
                boreholeBoundaries.Add(borehole.BoreholeId, reportData);

                Dispatch(new UploadAdditionalReportsToCollection(clientId, externalReportCollection, boreholeBoundaries, ex =>
                {
                    if (ex != null)
                    {
                        callback?.Invoke(null, ex);
                        return;
                    }

                    // Nothing is ever added to importedReports in this branch, so success hands
                    // the callback an empty list.
                    callback?.Invoke(importedReports, null);
                }));
            }
        }
    }
}
