/*
 * Answers borehole lookups by reading the app store's state at call time. GetBoreholeStateForBoxId
 * scans the boreholes of every project, skips those without data, and returns the first whose
 * Boxes has the given key, or null.
 */
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Services.WebApp
{
    public class BoreholeResolver : IBoreholeResolver
    {
        private readonly IStore<AppState> _store;

        public BoreholeResolver(IStore<AppState> store)
        {
            _store = store;
        }

        public BoreholeState GetBoreholeState(string boreholeId)
        {
            return AppStateSelectors.GetBoreholeState(_store.State, boreholeId);
        }

        public BoreholeState GetBoreholeStateForBoxId(string boxId)
        {
            // Casting to a nullable KeyValuePair makes FirstOrDefault return null when no key
            // matches, instead of a default struct that would never equal null.
            var boreholeState = _store.State.Projects.ProjectsById.Values
                .SelectMany(p => p.Boreholes.Values)
                .Where(x => x.HasData)
                .FirstOrDefault(borehole => borehole.Boxes.Where(w => w.Key == boxId).Cast<KeyValuePair<string, Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.BoxState>?>().FirstOrDefault() != null);

            return boreholeState;
        }
    }
}
