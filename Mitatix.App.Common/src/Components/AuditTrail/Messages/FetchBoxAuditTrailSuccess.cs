/*
 * Store message carrying the audit logs retrieved for a box. The reducer stores AuditLogs as given
 * and clears any info text or error. An empty sequence makes the view show its no-logs text.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.AuditTrail;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.AuditTrail.Messages
{
    public class FetchBoxAuditTrailSuccess : Message
    {
        public new const string Type = "FetchBoxAuditTrailSuccess";
        public IEnumerable<IAuditLog> AuditLogs { get; }
        public string BoxId { get; }
        public DateTime MessageTime { get; }

        public FetchBoxAuditTrailSuccess(string boxId, IEnumerable<IAuditLog> auditLogs, DateTime messageTime) : base(Type)
        {
            BoxId = boxId;
            AuditLogs = auditLogs;
            MessageTime = messageTime;
        }
    }
}
