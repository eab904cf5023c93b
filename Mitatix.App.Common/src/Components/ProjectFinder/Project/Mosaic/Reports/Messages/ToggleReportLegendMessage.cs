/*
 * Message that shows or hides the legend of the report identified by UniqueId, according to
 * ShowLegend.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages {
    public class ToggleReportLegendMessage : Message {
        public const string Type = nameof(ToggleReportLegendMessage);
        public string UniqueId { get; }
        public bool ShowLegend { get; }

        public ToggleReportLegendMessage(string uniqueId, bool showLegend) : base(Type) {
            UniqueId = uniqueId;
            ShowLegend = showLegend;
        }
    }
}
