/*
 * Message dispatched by SaveProjectUsedMineralGroups.Run for any exception, whether raised while
 * reading state or by the writer. It holds the project id and the caught exception.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class SaveProjectUsedMineralGroupsFailure : Message, IProjectSpecific
    {
        public const string Type = "SaveProjectUsedMineralGroupsFailure";
        public SaveProjectUsedMineralGroupsFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
