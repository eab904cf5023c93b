/*
 * Builds boundary data providers for a view configuration and borehole, caching each one so
 * repeated requests for the same pair reuse a single instance. The cache is scoped to one project
 * at a time: a request naming a different project first discards every cached provider.
 * GetProviderForCurrentContext fills in the project and borehole from the store's navigation state
 * and then delegates to GetProvider.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.BoundaryData.Providers;
using Mitatix.App.Common.General.Factories;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.BoundaryData
{
    public class DefaultBoundaryDataProviderFactory : IBoundaryDataProviderFactory
    {
        private readonly IStore<AppState> _store;
        private readonly IMineralColorResolverFactory _mineralColorResolverFactory;
        /// <summary>
        /// Keys join the config UniqueId and the borehole id with an underscore, so "cfg1" and
        /// "bh7" give "cfg1_bh7". The project is left out of the key because the cache never spans
        /// two projects.
        /// </summary>
        private readonly Dictionary<string, IBoundaryDataProvider> _providerCache = new Dictionary<string, IBoundaryDataProvider>();
        private string _lastProjectId;

        public DefaultBoundaryDataProviderFactory(
            IStore<AppState> store,
            IMineralColorResolverFactory mineralColorResolverFactory)
        {
            _store = store;
            _mineralColorResolverFactory = mineralColorResolverFactory;
        }

        public IBoundaryDataProvider GetProvider(BoundaryViewConfig config, string projectId, string boreholeId)
        {
            // Returning here skips the project check, so a null config leaves both the cache and
            // the last project untouched.
            if (config == null) return null;

            if (projectId != _lastProjectId)
            {
                _providerCache.Clear();
            }
            _lastProjectId = projectId;

            string cacheKey = config.UniqueId + "_" + boreholeId;
            if (_providerCache.ContainsKey(cacheKey))
            {
                return _providerCache[cacheKey];
            }

            IBoundaryDataProvider provider = null;

            switch (config.ProviderType)
            {
                case BoundaryDataProviders.AnnotationZones:
                    provider = new AnnotationBoundaryDataProvider(_store, config, _mineralColorResolverFactory, projectId, boreholeId);
                    break;

                case BoundaryDataProviders.BoundaryReport:
                    provider = new BoundaryReportDataProvider(_store, config, projectId, boreholeId);
                    break;
            }

            // Provider types with no case produce null, which is not cached, so the switch runs
            // again on every such request.
            if (provider != null)
            {
                _providerCache.Add(cacheKey, provider);
            }
            return provider;
        }

        public IBoundaryDataProvider GetProviderForCurrentContext(BoundaryViewConfig config)
        {
            string clientId = _store.State.NavigationState.ClientId;
            string projectId = _store.State.NavigationState.ProjectId;
            string boreholeId = _store.State.NavigationState.BoreholeId;
            return GetProvider(config, projectId, boreholeId);
        }
    }
}
