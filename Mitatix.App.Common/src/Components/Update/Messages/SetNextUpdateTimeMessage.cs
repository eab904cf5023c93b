/*
 * Sets or clears the time before which automatic applies are skipped; null resumes them, and a
 * future time pauses them.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Update.Messages
{
    public class SetNextUpdateTimeMessage : Message
    {
        public const string Type = "SetNextUpdateTimeMessage";

        public SetNextUpdateTimeMessage(DateTimeOffset? nextUpdateTime) : base(Type)
        {
            NextUpdateTime = nextUpdateTime;
        }
        public DateTimeOffset? NextUpdateTime { get; }
    }
}
