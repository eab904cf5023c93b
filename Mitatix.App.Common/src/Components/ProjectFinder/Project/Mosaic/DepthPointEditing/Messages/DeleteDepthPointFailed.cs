/*
 * Reports that deleting a depth point for a box failed. It keeps the exception so handlers can
 * read its details.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public class DeleteDepthPointFailed : Message, IBoxSpecific
    {
        public const string Type = "DeleteDepthPointFailed";

        public DeleteDepthPointFailed(string boxId, Exception exception) : base(Type)
        {
            BoxId = boxId;
            Exception = exception;
        }

        public string BoxId { get; }
        public Exception Exception { get; }
    }
}
