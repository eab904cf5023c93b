/*
 * Async action that removes an imported report's file from the file store and then dispatches
 * ImportedReportDeleted so state can drop the report. The file store is injected at construction
 * rather than resolved here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Components.ReportManagement.Messages
{
    public class DeleteImportedReport : AsyncAction<AppState>, IBoreholeSpecific
    {
        public const string Type = "DeleteImportedReport";

        private readonly IMvxFileStore _fileStore;

        public DeleteImportedReport(ImportedReport importedReport, IMvxFileStore fileStore) : base(Type)
        {
            ImportedReport = importedReport;
            _fileStore = fileStore;
        }
        
        [JsonIgnore]
        public string BoreholeId => ImportedReport.BoreholeId;

        public ImportedReport ImportedReport { get; }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                _fileStore.DeleteFile(ImportedReport.Path);
                dispatch(new ImportedReportDeleted(ImportedReport));
            }
            catch (Exception)
            {
                // If DeleteFile throws but the file is no longer there, the report is still
                // treated as deleted. If the file still exists, nothing is dispatched and the
                // exception goes no further, so state keeps the report.
                if (!_fileStore.Exists(ImportedReport.Path))
                {
                    dispatch(new ImportedReportDeleted(ImportedReport));
                }
            }

        }
    }
}
