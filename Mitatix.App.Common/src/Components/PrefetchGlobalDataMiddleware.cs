/*
 * Store middleware that loads shared reference data, dispatching fetches for minerals, mineral
 * groups and core log types once when the store initializes and again each time a user signs in.
 */
using Mitatix.App.Common.Components.Lithology;
using Mitatix.App.Common.Components.Minerals;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;
using System;

namespace Mitatix.App.Common.Components
{
    public class PrefetchGlobalDataMiddleware : IMiddleware<AppState>
    {
        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            if (message.MessageType == "UserSignedIn")
            {
                this.FetchData(store);
            }
            // Every message, sign-in included, is still forwarded, so this middleware never blocks
            // the chain.
            next(message);
        }
        public void Initialize(IStore<AppState> store)
        {
            this.FetchData(store);
        }
        private void FetchData(IStore<AppState> store)
        {
            // Each fetch action is built through the MvvmCross IoC container so its dependencies
            // are injected, then dispatched on the store.
            FetchMinerals fetchMinerals = Mvx.IocConstruct<FetchMinerals>();
            store.Dispatch(fetchMinerals);

            FetchMineralGroups fetchMineralGroups = Mvx.IocConstruct<FetchMineralGroups>();
            store.Dispatch(fetchMineralGroups);

            FetchCoreLogTypes fetchCoreLogTypes = Mvx.IocConstruct<FetchCoreLogTypes>();
            store.Dispatch(fetchCoreLogTypes);
        }
    }
}
