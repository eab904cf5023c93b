/*
 * Message that turns unique colours on or off for the report identified by UniqueId, according to
 * UniqueColours.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages {
    public class UseUniqueReportColoursMessage : Message {
        public const string Type = nameof(UseUniqueReportColoursMessage);

        public string UniqueId { get; }
        public bool UniqueColours { get; }
        public UseUniqueReportColoursMessage(string uniqueId, bool uniqueColours) : base(Type) {
            UniqueId = uniqueId;
            UniqueColours = uniqueColours;
        }
    }
}
