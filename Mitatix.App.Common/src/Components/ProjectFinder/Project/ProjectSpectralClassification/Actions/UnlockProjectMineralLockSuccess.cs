/*
 * Success message for unlocking a project mineral lock. It passes the project id, the lock data
 * returned by SetLockData, and its own Type string to the ProjectMineralLockSuccess base.
 */
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class UnlockProjectMineralLockSuccess : ProjectMineralLockSuccess, IProjectSpecific
    {
        public new const string Type = nameof(UnlockProjectMineralLockSuccess);

        public UnlockProjectMineralLockSuccess(
            string projectId,
            IProjectMineralLockData projectLock) : base(
            projectId, projectLock, Type)
        {
        }
    }
}
