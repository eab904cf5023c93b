/*
 * Store message carrying the new on or off value of the absolute range setting, marked with
 * IPersistenceTrigger.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Messages
{
    internal class AbsoluteRangeEnabledChangedMessage : Message, IPersistenceTrigger
    {
        public const string Type = "AbsoluteRangeEnabledChangedMessage";
        public AbsoluteRangeEnabledChangedMessage(bool enabled) : base(Type)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }
}
