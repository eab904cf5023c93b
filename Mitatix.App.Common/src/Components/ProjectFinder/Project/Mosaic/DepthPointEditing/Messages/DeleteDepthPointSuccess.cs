/*
 * Reports that a depth point was deleted. It carries the box and depth-point ids, so handlers know
 * which entry to drop.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public class DeleteDepthPointSuccess : Message, IBoxSpecific
    {
        public const string Type = "DeleteDepthPointSuccess";

        public DeleteDepthPointSuccess(string boxId,
                                       string depthPointId) : base(Type)
        {
            BoxId = boxId;
            DepthPointId = depthPointId;
        }

        public string BoxId { get; }
        public string DepthPointId { get; }
    }
}
