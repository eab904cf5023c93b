/*
 * Message setting a new interval, held as a double, for the report with the given unique id; it
 * carries no project id and is not project-specific.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class ChangeIntervalForReportMessage : Message
    {
        public new const string Type = "ChangeIntervalForReportMessage";

        public ChangeIntervalForReportMessage(string uniqueId, double interval) : base(Type)
        {
            UniqueId = uniqueId;
            Interval = interval;
        }
        public string UniqueId { get; }
        public double Interval { get; }
    }
}
