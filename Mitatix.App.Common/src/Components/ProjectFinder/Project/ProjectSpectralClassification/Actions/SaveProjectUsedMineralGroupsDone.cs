/*
 * Message dispatched by SaveProjectUsedMineralGroups.Run in place of Success when the writer
 * reports no change. It carries only the project id.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class SaveProjectUsedMineralGroupsDone : Message, IProjectSpecific
    {
        public const string Type = "SaveProjectUsedMineralGroupsDone";
        public SaveProjectUsedMineralGroupsDone(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
