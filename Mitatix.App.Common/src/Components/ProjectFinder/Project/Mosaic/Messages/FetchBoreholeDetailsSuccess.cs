/*
 * An immutable message dispatched when every borehole details request finishes without returning
 * an exception. It carries the project and borehole ids, the completion time and the borehole
 * pixel size.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public class FetchBoreholeDetailsSuccess : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "FetchBoreholeDetailsSuccess";
        public FetchBoreholeDetailsSuccess(string projectId, string boreholeId, double? pixelSize, DateTime now) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            AtTime = now;
            PixelSize = pixelSize;
        }

        public DateTime AtTime { get; }
        public string ProjectId { get; }
        public string BoreholeId { get; }
        /// <summary>
        /// Null when the metadata service returned no pixel size.
        /// </summary>
        public double? PixelSize { get; }
    }
}
