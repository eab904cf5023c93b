/*
 * Message choosing which series, by name, the report with the given unique id selects; both values
 * are read-only once the constructor has copied them.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class ChangeSelectedSeriesForReportMessage : Message
    {
        public new const string Type = "ChangeSelectedSeriesForReportMessage";

        public ChangeSelectedSeriesForReportMessage(string uniqueId, string seriesName) : base(Type)
        {
            UniqueId = uniqueId;
            SeriesName = seriesName;
        }
        public string UniqueId { get; }
        public string SeriesName { get; }
    }
}
