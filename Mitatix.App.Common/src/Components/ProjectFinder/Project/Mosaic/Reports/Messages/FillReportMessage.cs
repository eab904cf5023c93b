/*
 * Message that sets whether the report identified by UniqueId is drawn filled, according to the
 * FillReport flag.
 */
using Newtonsoft.Json;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages {
    public class FillReportMessage : Message {
        public const string Type = nameof(FillReportMessage);
        public string UniqueId { get; }
        public bool FillReport { get; }

        public FillReportMessage(string uniqueId, bool fillReport) : base(Type) {
            UniqueId = uniqueId;
            FillReport = fillReport;
        }
    }
}
