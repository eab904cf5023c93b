using System.Threading.Tasks;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Redux;
using Mitatix.App.SPA.Host;

namespace Mitatix.App
{
    /// <summary>
    /// Hands the web client's messages to the program's store and shows it the store's state. The
    /// store reduces a message on its own scheduler, so handling ends once it is dispatched.
    /// </summary>
    public class CommandHandler : ICommandHandler
    {
        private readonly IStore<AppState> _store;

        public CommandHandler(IStore<AppState> store)
        {
            _store = store;
        }

        public Task Handle(Message message)
        {
            _store.Dispatch(message);
            return Task.CompletedTask;
        }

        public AppState State => _store.State;
    }
}
