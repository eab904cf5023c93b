/*
 * Looks up a box's state by id through AppStateSelectors. It reads the store's state at the moment
 * of each call rather than keeping a copy.
 */
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Services.WebApp
{
    public class BoxResolver : IBoxResolver
    {
        private readonly IStore<AppState> _store;

        public BoxResolver(IStore<AppState> store)
        {
            _store = store;
        }

        public BoxState GetBoxState(string boxId)
        {
            var boxState = AppStateSelectors.GetBoxState(_store.State, boxId);
            return boxState;
        }
    }
}
