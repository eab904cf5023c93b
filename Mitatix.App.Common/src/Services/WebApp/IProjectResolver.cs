/*
 * Looks up a project's state either by the project id or by a borehole id.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project;

namespace Mitatix.App.Common.Services.WebApp
{
    public interface IProjectResolver
    {
        ProjectState GetProjectState(string projectId);
        ProjectState GetProjectStateForBoreholeId(string boreholeId);
    }
}
