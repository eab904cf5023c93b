/*
 * Store message carrying the new on or off value of heatmap auto configuration, marked with
 * IPersistenceTrigger and dispatched from settings.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Messages
{
    public class HeatmapAutoConfigurationEnabledChangedMessage : Message, IPersistenceTrigger
    {
        public const string Type = "HeatmapAutoConfigurationEnabledChangedMessage";
        public HeatmapAutoConfigurationEnabledChangedMessage(bool enabled) : base(Type)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }
}
