/*
 * Loads a box's audit logs through the injected retriever and reports progress as dispatched
 * messages: a started message, then either success with the logs and a timestamp, or failure with
 * the caught exception. Nothing is fetched when state already shows a download in progress.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.AuditTrail;
using Mitatix.App.Common.Components.AuditTrail.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.AuditTrail.Actions
{
    public class FetchBoxAuditTrail : AsyncAction<AppState>
    {
        public const string Type = "FetchBoxAuditTrail";

        private readonly string _boxId;
        private readonly IAuditTrailRetriever<BoxAuditTrail> _auditTrailRetriever;

        public FetchBoxAuditTrail(string boxId, IAuditTrailRetriever<BoxAuditTrail> lockRetriever) : base(nameof(FetchBoxAuditTrail))
        {
            _boxId = boxId;
            _auditTrailRetriever = lockRetriever;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Returns without dispatching any message, so the caller sees no started or failed
            // event for a skipped request.
            if (getState().BoxAuditTrailState.IsDownloadingAuditTrail)
                return;
            
            dispatch(new FetchBoxAuditTrailStarted(_boxId));
            try
            {
                // Any exception from either awaited step, including cancellation, goes to the
                // catch below and becomes a failure message.
                var trail = await _auditTrailRetriever.GetAuditTrail(_boxId, cancellationToken);
                var logs = await trail.GetAuditLogs(cancellationToken);
                
                // The timestamp is local time, not UTC.
                dispatch(new FetchBoxAuditTrailSuccess(_boxId, logs, DateTime.Now));
            }
            catch (Exception ex)
            {
                dispatch(new FetchBoxAuditTrailFailed(_boxId, ex));
            }
        }
    }
}
