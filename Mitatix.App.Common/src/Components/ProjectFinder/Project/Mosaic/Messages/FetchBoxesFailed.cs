/*
 * An immutable message reporting that loading a borehole's boxes failed. It carries the project
 * and borehole ids and the exception thrown by the box read model.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    /// <summary>
    /// Boxes come first in FetchBoreholeDetails' task order, so this same exception is the one
    /// later sent in FetchBoreholeDetailsFailed.
    /// </summary>
    public class FetchBoxesFailed : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "FetchBoxesFailed";
        public FetchBoxesFailed(string projectId, string boreholeId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }

        public Exception Exception { get; }
        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
