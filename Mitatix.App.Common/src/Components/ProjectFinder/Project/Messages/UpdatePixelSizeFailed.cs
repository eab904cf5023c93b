/*
 * Reports a failed project-wide pixel-size update. It carries the project id, the exception and
 * the pixel size that was attempted, and is tagged through IProjectSpecific.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class UpdatePixelSizeFailed : Message, IProjectSpecific
    {
        public const string Type = "UpdatePixelSizeFailed";

        public UpdatePixelSizeFailed(string projectId, Exception exception, double pixelSize) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
            PixelSize = pixelSize;
        }

        public Exception Exception { get; }
        public string ProjectId { get; }
        public double PixelSize { get; }
    }
}
