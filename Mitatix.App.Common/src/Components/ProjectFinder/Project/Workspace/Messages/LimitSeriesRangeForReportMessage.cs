/*
 * Message limiting the range of one series, by key, in the report with the given unique id;
 * SettingScope names the scope the range setting belongs to. All four values are fixed by the
 * constructor.
 */
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class LimitSeriesRangeForReportMessage : Message
    {
        public new const string Type = "LimitSeriesRangeForReportMessage";

        public LimitSeriesRangeForReportMessage(string uniqueId, string seriesKey, SeriesRange range, WorkspaceSeriesScopeIdentifier settingScope) : base(Type)
        {
            UniqueId = uniqueId;
            SeriesKey = seriesKey;
            Range = range;
            SettingScope = settingScope;

        }
        public string UniqueId { get; }
        public string SeriesKey { get; }
        public SeriesRange Range { get; }

        public WorkspaceSeriesScopeIdentifier SettingScope { get; }
    }
}
