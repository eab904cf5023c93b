/*
 * Message dispatched when the generation run throws at any step. It carries the project id,
 * exposed through IProjectSpecific, and the caught exception, so that handlers know which project
 * failed and why.
 */
using System;
using Mitatix.App.Common;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class StartProjectMineralProductGenerationFailure : Message, IProjectSpecific
    {
        public new const string Type = nameof(StartProjectMineralProductGenerationFailure);

        public StartProjectMineralProductGenerationFailure(string projectId, Exception exception) : base(Type)
        {
            this.ProjectId = projectId;
            this.Exception = exception;
        }

        public string ProjectId { get; }

        public Exception Exception { get; }
    }
}
