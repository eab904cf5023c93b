/*
 * Message toggling one named series of the report with the given unique id; Visible set to true
 * asks for it to be shown, false for it to be hidden.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class ChangeSeriesVisibilityForReportMessage : Message
    {
        public new const string Type = "ChangeSeriesVisibilityForReportMessage";

        public ChangeSeriesVisibilityForReportMessage(string uniqueId, string seriesName, bool visible) : base(Type)
        {
            UniqueId = uniqueId;
            SeriesName = seriesName;
            Visible = visible;
        }
        public string UniqueId { get; }
        public string SeriesName { get; }
        public bool Visible { get; }
    }
}
