/*
 * Carries a failed save of a project's used mineral groups as a dispatchable message. The Type
 * constant tags it through the base constructor, and the project id and caught exception are kept
 * as read-only properties.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;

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
