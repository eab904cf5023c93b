/*
 * Creates a shared external report collection through the borehole metadata service. It dispatches
 * a started message first, then either a succeeded or a failed message. After a successful create
 * it dispatches a delete for every imported report passed in, so the local copies are dropped only
 * once the shared collection exists. The optional callback is invoked last, with the result on
 * success or with the exception on failure, and exceptions are not rethrown to the caller of
 * Execute.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Files;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class CreateExternalReportCollection : AsyncAction<AppState>
    {
        public const string Type = "CreateExternalReportCollection";

        private readonly IBoreholeProductReadModel _boreholeProductReadModel =
            Mvx.Resolve<IBoreholeProductReadModel>();

        private readonly IBoreholeMetadataService _boreholeMetadataService = Mvx.Resolve<IBoreholeMetadataService>();
        private readonly IMicroServiceOfferInterface _fileOfferer = Mvx.Resolve<IMicroServiceOfferInterface>();
        private readonly IMvxFileStore _fileStore = Mvx.Resolve<IMvxFileStore>();
        /// <summary>
        /// Optional; invoked with (result, null) on success or (null, exception) on failure, never
        /// with both set.
        /// </summary>
        private readonly Action<ExternalReportCollection, Exception> _callback;

        public CreateExternalReportCollection(string clientId, ExternalReportCollection externalReportCollection,
            IEnumerable<ImportedReport> importedReports, Action<ExternalReportCollection, Exception> callback = null)
            : base(Type)
        {
            ClientId = clientId;
            ExternalReportCollection = externalReportCollection;
            // Stored as given and enumerated only after the service call succeeds, so a lazy
            // sequence is evaluated at that point.
            ImportedReports = importedReports;
            _callback = callback;
        
        }

        public ExternalReportCollection ExternalReportCollection { get; }
        public IEnumerable<ImportedReport> ImportedReports { get; }
        public string ClientId { get; }


        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            dispatch(new CreateExternalReportCollectionStarted(ExternalReportCollection));

            try
            {
                // The returned collection is what the succeeded message and the callback carry,
                // rather than the one passed in.
                var result = await _boreholeMetadataService.CreateExternalReportCollection(ExternalReportCollection);
                if (result.FileTypeId == null)
                {
                    var exception = new Exception("Reports cannot be uploaded because we could not allocate a fileTypeId.");
                    dispatch(new CreateExternalReportCollectionFailed(ExternalReportCollection, exception));
                    // Throwing sends control to the catch block, so the callback receives this
                    // exception and no imported report is deleted.
                    throw exception;
                }
                // Pairs the id of the collection that was sent with the collection the service
                // returned.
                dispatch(new CreateExternalReportCollectionSucceeded(ExternalReportCollection._id, result));
                
                // Each imported report gets its own delete message, carrying the file store so its
                // local file can be removed.
                foreach(var report in ImportedReports)
                {
                    dispatch(new DeleteImportedReport(report, _fileStore));
                }
                _callback?.Invoke(result, null);
            }
            catch(Exception e)
            {
                // Reached by any exception from the service call, from the FileTypeId check, or
                // from a dispatch inside the try block.
                dispatch(new CreateExternalReportCollectionFailed(ExternalReportCollection, e));
                _callback?.Invoke(null, e);
            }
        }
    }
}
