/*
 * Message dispatched first by the generation run, before any lock is touched. It carries only the
 * project id, exposed through IProjectSpecific, to say which project's generation has begun.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class StartProjectMineralProductGenerationStarted
        : Message
            , IProjectSpecific
    {
        public new const string Type = nameof(StartProjectMineralProductGenerationStarted);

        public StartProjectMineralProductGenerationStarted(string projectId) : base(Type)
        {
            this.ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
