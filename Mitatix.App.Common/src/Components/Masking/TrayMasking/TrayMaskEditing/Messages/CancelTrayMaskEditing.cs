/*
 * Message holding the project, borehole and box ids for cancelling tray mask editing. It is marked
 * as specific to a borehole and a box through `IBoreholeSpecific` and `IBoxSpecific`.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages
{
    public class CancelTrayMaskEditing : Message, IBoreholeSpecific, IBoxSpecific
    {
        /// <summary>
        /// Handlers match on this string, so changing it breaks every switch that uses
        /// `CancelTrayMaskEditing.Type`.
        /// </summary>
        public const string Type = "CancelTrayMaskEditing";

        public CancelTrayMaskEditing(string projectId, string boreholeId, string boxId)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }
    }
}
