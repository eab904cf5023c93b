/*
 * Carries the exception from a failed class-group fetch, together with the project, borehole and
 * box it was for. It is marked as specific to each of those three through its interfaces.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages
{
    public class FetchBoxClassGroupsFailed : Message, IProjectSpecific, IBoreholeSpecific, IBoxSpecific
    {
        public const string Type = "FetchBoxClassGroupsFailed";
        public FetchBoxClassGroupsFailed(string projectId, string boreholeId, string boxId, Exception exception) : base(Type)
        {
            Exception = exception;
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }
        public Exception Exception { get; }
    }
}
