/*
 * Looks up the state of a box by its id.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;

namespace Mitatix.App.Common.Services.WebApp
{
    public interface IBoxResolver
    {
        BoxState GetBoxState(string boxId);
    }
}
