/*
 * Started message for unlocking a project mineral lock, dispatched before the lock is fetched. It
 * passes the project id and its own Type to the ProjectMineralLockStarted base.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class UnlockProjectMineralLockStarted : ProjectMineralLockStarted, IProjectSpecific
    {
        public new const string Type = nameof(UnlockProjectMineralLockStarted);

        public UnlockProjectMineralLockStarted(string projectId) : base(
            projectId, Type)
        {
        }
    }
}
