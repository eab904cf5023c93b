/*
 * Looks up projects in the app store's current state. It finds one either by id through
 * AppStateSelectors or as the first project whose Boreholes contain a given borehole id.
 */
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Services.WebApp
{
    public class ProjectResolver : IProjectResolver
    {
        private readonly IStore<AppState> _store;

        public ProjectResolver(IStore<AppState> store)
        {
            _store = store;
        }

        public ProjectState GetProjectState(string projectId)
        {
            return AppStateSelectors.GetProject(_store.State, projectId);
        }

        public ProjectState GetProjectStateForBoreholeId(string boreholeId)
        {
            // Unlike the borehole search, no HasData filter applies here. The nullable cast lets
            // FirstOrDefault yield null for a project without the key, and the method returns null
            // when no project matches.
            var projectState = _store.State.Projects.ProjectsById.Values
                .FirstOrDefault(project => project.Boreholes.Where(w => w.Key == boreholeId).Cast<KeyValuePair<string, Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.BoreholeState>?>().FirstOrDefault() != null);
            return projectState;
        }
    }
}
