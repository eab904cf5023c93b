/*
 * Dialog handler that also exposes the projects a launch can navigate to, as a read-only sequence.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.DisplayModels;

namespace Mitatix.App.Common.Services.ApplicationLauncher
{
    public interface ILaunchNavigateToProjectHandler : IShowDialogHandler
    {
        IEnumerable<ProjectDisplayModel> Projects { get; }
    }
}
