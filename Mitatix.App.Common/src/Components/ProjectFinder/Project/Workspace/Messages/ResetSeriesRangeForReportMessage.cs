/*
 * Message resetting the range of one series, by key, in the report with the given unique id, the
 * counterpart of LimitSeriesRangeForReportMessage.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class ResetSeriesRangeForReportMessage : Message
    {
        public new const string Type = "ResetSeriesRangeForReportMessage";

        public ResetSeriesRangeForReportMessage(string uniqueId, string seriesKey) : base(Type)
        {
            UniqueId = uniqueId;
            SeriesKey = seriesKey;
        }
        public string UniqueId { get; }
        public string SeriesKey { get; }
    }
}
