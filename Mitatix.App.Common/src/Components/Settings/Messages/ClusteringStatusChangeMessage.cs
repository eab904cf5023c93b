/*
 * Store message carrying the new on or off state of clustering, marked with IPersistenceTrigger
 * and dispatched by the settings screen.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Messages
{
    internal class ClusteringStatusChangeMessage : Message, IPersistenceTrigger
    {
        public const string Type = "ClusteringStatusChangeMessage";
        public ClusteringStatusChangeMessage(bool enabled) : base(Type)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }
}
