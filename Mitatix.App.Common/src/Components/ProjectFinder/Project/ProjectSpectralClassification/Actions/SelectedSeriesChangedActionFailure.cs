/*
 * Ends a selected-series change in error. Run dispatches it from its catch block with the project
 * id and the caught exception, both kept as read-only properties after the Type tag reaches the
 * base.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class SelectedSeriesChangedActionFailure : Message, IProjectSpecific
    {
        public const string Type = "SelectedSeriesChangedActionFailure";
        public SelectedSeriesChangedActionFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }

        public Exception Exception { get; }
    }
}
