/*
 * Contract for handling a Message asynchronously and exposing an AppState.
 */
using System.Threading.Tasks;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.SPA.Host
{
    public interface ICommandHandler
    {
        Task Handle(Message message);
        AppState State { get; }
    }
}
