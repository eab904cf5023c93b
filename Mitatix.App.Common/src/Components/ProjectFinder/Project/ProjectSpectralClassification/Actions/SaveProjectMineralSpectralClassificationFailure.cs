/*
 * Message dispatched by SaveProjectMineralSpectralClassification.Run when any step of the save
 * throws, including a write that returns false. It keeps the project id and the caught exception.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class SaveProjectMineralSpectralClassificationFailure : Message, IProjectSpecific
    {
        public const string Type = "SaveProjectMineralSpectralClassificationFailure";
        public SaveProjectMineralSpectralClassificationFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
