/*
 * Async action that sends an external report collection to the borehole metadata service. It then
 * dispatches a success message with the updated result, or a failure message when no FileTypeId
 * came back. Every outcome, including an exception thrown by the service, ends with the optional
 * callback receiving either null or the exception.
 */
using System.Threading.Tasks;
using System;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using System.Collections.Generic;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class UpdateExternalReportCollectionConstructionAction : AsyncAction<AppState>
    {
        /// <summary>
        /// Holds the same string passed to the AsyncAction base constructor.
        /// </summary>
        public const string Type = nameof(UpdateExternalReportCollectionConstructionAction);
        private string clientId;
        private IEnumerable<ImportedReport> importedReports;
        private Action<Exception> callback;
        /// <summary>
        /// The service is resolved from the MvvmCross container when the action is constructed, so
        /// it must be registered before any instance is created.
        /// </summary>
        private readonly IBoreholeMetadataService _boreholeMetadataService = Mvx.Resolve<IBoreholeMetadataService>();
        public ExternalReportCollection ExternalReportCollection { get; }
        public UpdateExternalReportCollectionConstructionAction(string clientId, ExternalReportCollection externalReportCollection, IEnumerable<ImportedReport> importedReports, Action<Exception> callback) : base(nameof(UpdateExternalReportCollectionConstructionAction))
        {
            this.clientId = clientId;
            ExternalReportCollection = externalReportCollection;
            this.importedReports = importedReports;
            this.callback = callback;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, System.Threading.CancellationToken cancellationToken)
        {
            // This stays null only on the success path, and the callback relies on that value to
            // tell success from failure.
            Exception exception = null;
            try
            {
                var updateExtRepCollection = await _boreholeMetadataService.UpdateExternalReportCollection(ExternalReportCollection);

                // A result without a FileTypeId is treated as a failure even though the service
                // call itself returned normally.
                if (updateExtRepCollection.FileTypeId == null)
                {
                    exception = new Exception($"Reports cannot be uploaded because we could not allocate a fileTypeId.");
                    dispatch(new ShareExternalReportCollectionFailed(ExternalReportCollection, exception));
                    // The missing FileTypeId case reaches the caller through the callback below.
                }
                else
                {
                    // The success message carries the original collection's _id together with the
                    // updated collection returned by the service.
                    dispatch(new ShareExternalReportCollectionSucceeded(ExternalReportCollection._id, updateExtRepCollection));
                }
            }
            catch (Exception ex)
            {
                // A thrown exception dispatches no failure message; it reaches the caller only
                // through the callback.
                exception = ex;
            }
            // The null-conditional call makes the callback optional. When it is provided, it runs
            // exactly once per Execute, after any dispatch.
            callback?.Invoke(exception);
        }
    }
}
