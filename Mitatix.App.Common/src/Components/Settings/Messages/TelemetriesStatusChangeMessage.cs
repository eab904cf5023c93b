/*
 * Store message carrying the new on or off state of telemetries, marked with IPersistenceTrigger
 * and dispatched by the settings screen.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Messages
{
    internal class TelemetriesStatusChangeMessage : Message, IPersistenceTrigger
    {
        public const string Type = "TelemetriesStatusChangeMessage";
        public TelemetriesStatusChangeMessage(bool enabled) : base(Type)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }
}
