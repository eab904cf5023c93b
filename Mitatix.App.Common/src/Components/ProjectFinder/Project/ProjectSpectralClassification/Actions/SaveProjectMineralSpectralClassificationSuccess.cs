/*
 * Message dispatched last by SaveProjectMineralSpectralClassification.Run, either after the write
 * succeeds or right after Started when no borehole has pending mapping changes. It carries only
 * the project id.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class SaveProjectMineralSpectralClassificationSuccess : Message, IProjectSpecific
    {
        public const string Type = "SaveProjectMineralSpectralClassificationSuccess";
        public string ProjectId { get; }
        public SaveProjectMineralSpectralClassificationSuccess(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }
}
