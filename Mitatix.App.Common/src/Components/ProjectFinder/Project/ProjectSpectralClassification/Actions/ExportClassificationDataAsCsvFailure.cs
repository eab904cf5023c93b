/*
 * Message dispatched when the classification CSV export throws. It carries the project id and the
 * caught exception so handlers can report the failure against that project.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class ExportClassificationDataAsCsvFailure : Message, IProjectSpecific
    {
        public const string Type = "ExportClassificationDataAsCsvFailure";

        public string ProjectId { get; }

        public Exception Exception { get; }

        public ExportClassificationDataAsCsvFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }
    }
}
