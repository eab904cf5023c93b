/*
 * Message dispatched first by SaveProjectMineralSpectralClassification.Run, before the project
 * state is read. It carries only the id of the project whose save has begun.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class SaveProjectMineralSpectralClassificationStarted : Message, IProjectSpecific
    {
        public const string Type = "SaveProjectMineralSpectralClassificationStarted";
        public SaveProjectMineralSpectralClassificationStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
