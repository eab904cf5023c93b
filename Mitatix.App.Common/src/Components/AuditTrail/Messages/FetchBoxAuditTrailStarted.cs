/*
 * Store message marking the start of a fetch. The reducer opens the view and shows InfoMessage,
 * which defaults to a fixed progress text.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.AuditTrail.Messages
{
    public class FetchBoxAuditTrailStarted : Message
    {
        public new const string Type = "FetchBoxAuditTrailStarted";
        public string BoxId { get; }
        public string InfoMessage { get; } = "Acquiring audit trail history for box";

        public FetchBoxAuditTrailStarted(string boxId) : base(Type)
        {
            BoxId = boxId;
        }
    }
}
