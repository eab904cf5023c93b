/*
 * Marks the start of a depth-point deletion for a box and carries only the box id.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public class DeleteDepthPointStarted : Message, IBoxSpecific
    {
        public const string Type = "DeleteDepthPointStarted";

        public DeleteDepthPointStarted(string boxId) : base(Type)
        {
            BoxId = boxId;
        }

        public string BoxId { get; }
    }
}
