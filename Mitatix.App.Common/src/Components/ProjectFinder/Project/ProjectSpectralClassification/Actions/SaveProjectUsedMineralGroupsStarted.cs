/*
 * Message dispatched by SaveProjectUsedMineralGroups.Run just before the write, only when the
 * converted group list is non-empty. It carries only the project id.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class SaveProjectUsedMineralGroupsStarted : Message, IProjectSpecific
    {
        public const string Type = "SaveProjectUsedMineralGroupsStarted";
        public SaveProjectUsedMineralGroupsStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
