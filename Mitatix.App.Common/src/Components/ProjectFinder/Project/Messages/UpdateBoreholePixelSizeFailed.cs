/*
 * Reports a failed borehole pixel-size update. It carries both ids, the exception and the pixel
 * size that was attempted, so the rejected value travels with the error. It is tagged as both
 * project- and borehole-specific.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class UpdateBoreholePixelSizeFailed : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "UpdateBoreholePixelSizeFailed";

        public UpdateBoreholePixelSizeFailed(string projectId, string boreholeId, Exception exception, double pixelSize) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
            PixelSize = pixelSize;
        }

        public Exception Exception { get; }
        public string ProjectId { get; }
        public string BoreholeId { get; }
        public double PixelSize { get; }
    }
}
