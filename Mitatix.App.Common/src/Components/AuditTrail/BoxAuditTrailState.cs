/*
 * Holds the fetch status of the box audit trail view and updates it from the three fetch messages.
 * Reduce changes the given instance in place and returns that same object. Any other message type
 * returns it untouched.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.AuditTrail;
using Mitatix.App.Common.Components.AuditTrail.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.AuditTrail
{
    public class BoxAuditTrailState
    {
        public bool IsDownloadingAuditTrail { get; private set; }
        /// <summary>
        /// Null means the reducer has no open or close request. The view model applies this value
        /// only when it has one, so Success and Failed reset it to null after Started set it to
        /// true.
        /// </summary>
        public bool? IsAuditTrailViewOpen { get; internal set; }
        public string AuditTrailFetchInfoMessage { get; internal set; }
        public Exception AuditTrailFetchException { get; internal set; }
        public IEnumerable<IAuditLog> AuditLogs { get; private set; }

        /// <summary>
        /// inputState must not be null for the three handled message types. BoxId is not compared,
        /// so a result for any box overwrites the current state.
        /// </summary>
        public static BoxAuditTrailState Reduce(BoxAuditTrailState inputState, Message message)
        {
            switch (message.MessageType)
            {
                // On success the info text and error are cleared and the logs are taken as given;
                // an empty sequence is kept as empty, not turned into null.
                case FetchBoxAuditTrailSuccess.Type:
                    inputState.IsDownloadingAuditTrail = false;
                    inputState.IsAuditTrailViewOpen = null;
                    FetchBoxAuditTrailSuccess fetchBoxAuditTrailSuccessMessage = message.To<FetchBoxAuditTrailSuccess>();
                    inputState.AuditTrailFetchInfoMessage = null;
                    inputState.AuditTrailFetchException = null;
                    inputState.AuditLogs = fetchBoxAuditTrailSuccessMessage.AuditLogs;
                    break;
                // On failure the logs are set to null so no earlier entries stay visible, and only
                // the exception is left for the view to show.
                case FetchBoxAuditTrailFailed.Type:
                    inputState.IsDownloadingAuditTrail = false;
                    inputState.IsAuditTrailViewOpen = null;
                    FetchBoxAuditTrailFailed fetchBoxAuditTrailFailedMessage = message.To<FetchBoxAuditTrailFailed>();
                    inputState.AuditTrailFetchInfoMessage = null;
                    inputState.AuditTrailFetchException = fetchBoxAuditTrailFailedMessage.Exception;
                    inputState.AuditLogs = null;
                    break;
                // Clears the previous error and logs before marking the download as running, so
                // the view shows only the progress text.
                case FetchBoxAuditTrailStarted.Type:
                    inputState.IsAuditTrailViewOpen = true;
                    FetchBoxAuditTrailStarted fetchBoxAuditTrailStartedMessage = message.To<FetchBoxAuditTrailStarted>();
                    inputState.AuditTrailFetchInfoMessage = fetchBoxAuditTrailStartedMessage.InfoMessage;
                    inputState.AuditTrailFetchException = null;
                    inputState.AuditLogs = null;
                    inputState.IsDownloadingAuditTrail = true;
                    break;
            }
            return inputState;
        }
    }
}
