/*
 * Looks up a borehole's state either by its own id or by a box id.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;

namespace Mitatix.App.Common.Services.WebApp
{
    public interface IBoreholeResolver
    {
        BoreholeState GetBoreholeState(string boreholeId);
        BoreholeState GetBoreholeStateForBoxId(string boxId);
    }
}
