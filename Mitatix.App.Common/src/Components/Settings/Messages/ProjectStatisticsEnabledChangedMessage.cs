/*
 * Store message carrying the new on or off value of project statistics, marked with
 * IPersistenceTrigger and dispatched by the settings screen.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings.Messages
{
    internal class ProjectStatisticsEnabledChangedMessage : Message, IPersistenceTrigger
    {
        public const string Type = "ProjectStatisticsEnabledChangedMessage";
        public ProjectStatisticsEnabledChangedMessage(bool enabled) : base(Type)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }
}
