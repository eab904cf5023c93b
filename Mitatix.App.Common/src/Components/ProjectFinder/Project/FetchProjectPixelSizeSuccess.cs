/*
 * Immutable message with the fetched pixel size, the project id and the time the size was
 * received.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project {
    /// <summary>
    /// Sent when a project's pixel size has been successfully fetched
    /// </summary>
    public class FetchProjectPixelSizeSuccess : Message, IProjectSpecific {
        public const string Type = "FetchProjectPixelSizeSuccess";

        public FetchProjectPixelSizeSuccess(String projectId,double size, DateTime updateTime) : base(Type)
        {
            ProjectId = projectId;
            Size = size;
            // The updateTime argument is exposed as AtTime. FetchProjectPixelSize passes
            // DateTime.Now, so it is local time, not UTC.
            AtTime = updateTime;
        }

        public double Size { get; }
        public String ProjectId { get; }
        public DateTime AtTime { get; }

        
    }
}
