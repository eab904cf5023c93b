/*
 * Store message reporting a failed audit trail fetch for a box. The view shows Exception's Message
 * after an "Error: " prefix.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.AuditTrail.Messages
{
    public class FetchBoxAuditTrailFailed : Message
    {
        public new const string Type = "FetchBoxAuditTrailFailed";
        public string BoxId { get; }
        public Exception Exception { get; }

        public FetchBoxAuditTrailFailed(string boxId, Exception exception) : base(Type)
        {
            BoxId = boxId;
            Exception = exception;
        }
    }
}
