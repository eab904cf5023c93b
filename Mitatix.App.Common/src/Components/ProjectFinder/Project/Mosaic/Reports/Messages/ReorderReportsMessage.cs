/*
 * Message asking for reports to be reordered. It identifies the reports by the ids that mark the
 * place before and the place after the move.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages {
    public class ReorderReportsMessage : Message {
        public const string Type = nameof(ReorderReportsMessage);

        public string PlaceBeforeId { get; }
        public string PlaceAfterId { get; }

        public ReorderReportsMessage(string placeBeforeId, string placeAfterId) : base(Type) {
            PlaceBeforeId = placeBeforeId;
            PlaceAfterId = placeAfterId;
        }
    }
}
