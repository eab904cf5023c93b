/*
 * Message with the Type string below and one read-only project id set at construction. The base
 * Message receives Type, and IProjectSpecific exposes ProjectId.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class SaveProjectMineralSpectralClassificationDone : Message, IProjectSpecific
    {
        public const string Type = "SaveProjectMineralSpectralClassificationDone";
        public SaveProjectMineralSpectralClassificationDone(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
