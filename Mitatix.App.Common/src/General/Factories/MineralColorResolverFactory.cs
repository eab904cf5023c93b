/*
 * Hands out one MineralColorResolver per project id, built on the first request and reused
 * afterwards. The factory subscribes to the store when it is constructed, and on every state
 * change it calls UpdateMinerals and UpdateCoreLogItems on each cached resolver; Dispose ends that
 * subscription.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.General.Resolvers;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Mineral;

namespace Mitatix.App.Common.General.Factories
{
    public class MineralColorResolverFactory : IMineralColorResolverFactory, IDisposable
    {
        private readonly IStore<AppState> _store;
        private readonly Action _unsubscribe;
        /// <summary>
        /// Entries are only ever added, so each resolver lives as long as the factory.
        /// </summary>
        private readonly Dictionary<string, MineralColorResolver> _cache = new Dictionary<string, MineralColorResolver>();

        public MineralColorResolverFactory(IStore<AppState> store)
        {
            _store = store;
            _unsubscribe = store.Subscribe(AppStateChanged);
        }

        private void AppStateChanged(AppState state)
        {
            foreach (MineralColorResolver item in _cache.Values)
            {
                state.GetProject(item.ProjectId);
                item.UpdateMinerals();
                item.UpdateCoreLogItems();
            }
        }

        public IMineralColorResolver GetResolver(string projectId)
        {
            // A cached resolver is returned without checking that its project still exists in the
            // state.
            if (_cache.TryGetValue(projectId, out MineralColorResolver resolver))
            {
                return resolver;
            }

            var state = _store.State;

            var project = state.GetProject(projectId);
            // The not-found error can occur only on the first request for an id. Once the resolver
            // is cached, its getter falls back to this captured project.
            if (project == null)
            {
                throw new ArgumentException($"Project {projectId} not found");
            }
            // The lambdas read the current store state on each call, so later store changes
            // reach these getters.
            resolver = new MineralColorResolver(
                projectId,
                project.ClientId,
                () => _store.State.MineralState,
                () => (_store.State.GetProject(projectId) ?? project).SpectralClassification.ProjectMineralGroups,
                () => _store.State.CoreLogState);
            _cache[projectId] = resolver;
            return resolver;
        }

        public void Dispose()
        {
            // Dispose does not clear the cache.
            _unsubscribe?.Invoke();
        }
    }
}
