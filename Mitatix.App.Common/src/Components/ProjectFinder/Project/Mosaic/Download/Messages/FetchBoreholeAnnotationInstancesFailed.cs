/*
 * Dispatched by DownloadBoreholeAnnotationInstancesAction when any exception escapes its provider
 * polling, including a missing project or borehole annotation state; it keeps the exception
 * itself. DownloadState.Reduce does not handle it, so the step is left unchanged.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class FetchBoreholeAnnotationInstancesFailed : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = nameof(FetchBoreholeAnnotationInstancesFailed);

        public FetchBoreholeAnnotationInstancesFailed(string projectId, string boreholeId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Error = exception;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public Exception Error { get; }
    }
}
