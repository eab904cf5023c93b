/*
 * Failure message for unlocking a project mineral lock. It adds only its own Type string and hands
 * the project id and exception to the shared ProjectMineralLockFailed base.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class UnlockProjectMineralLockFailed : ProjectMineralLockFailed, IProjectSpecific
    {
        public new const string Type = nameof(UnlockProjectMineralLockFailed);

        public UnlockProjectMineralLockFailed(string projectId, Exception exception) : base(
            projectId, exception, Type)
        {
        }
    }
}
