/*
 * Store message carrying the new on or off value of the segment report, marked with
 * IPersistenceTrigger and dispatched from settings.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Messages
{
    public class SegmentReportEnabledChangedMessage : Message, IPersistenceTrigger
    {
        public const string Type = "SegmentReportEnabledChangedMessage";
        public SegmentReportEnabledChangedMessage(bool enabled) : base(Type)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }
}
