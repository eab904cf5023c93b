/*
 * Static factories that build the ProjectFinder messages for loading the project list and for
 * selecting or clearing the selected project.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;
using IXTADOR.Shared.Services.ClientResources;

namespace Mitatix.App.Common.Components.ProjectFinder
{
    public class ActionsCreator
    {
        public static Message LoadProjects()
        {
            // The read model is resolved from the Mvx container on each call, so it must be
            // registered before this runs.
            return new LoadProjects(Mvx.Resolve<IProjectReadModel>());
        }

        public static Message SelectProject(string projectId, string clientId)
        {
            return new SelectProject(projectId, clientId);
        }

        public static Message UnselectProject()
        {
            return new UnselectProject();
        }
    }
}
