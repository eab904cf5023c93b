/*
 * Reports a successful project-wide pixel-size update, carrying the project id and the pixel size
 * the service accepted.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class UpdatePixelSizeSuccess : Message, IProjectSpecific
    {
        public const string Type = "UpdatePixelSizeSuccess";

        public UpdatePixelSizeSuccess(string projectId, double pixelSize) : base(Type)
        {
            ProjectId = projectId;
            PixelSize = pixelSize;
        }

        public string ProjectId { get; }
        public double PixelSize { get; }
    }
}
