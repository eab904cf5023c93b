/*
 * Reports a successful borehole pixel-size update. It carries both ids and the pixel size the
 * service accepted, and is tagged only through IProjectSpecific.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class UpdateBoreholePixelSizeSuccess : Message, IProjectSpecific
    {
        public const string Type = "UpdateBoreholePixelSizeSuccess";

        public UpdateBoreholePixelSizeSuccess(string projectId, string boreholeId, double pixelSize) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            PixelSize = pixelSize;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public double PixelSize { get; }
    }
}
