/*
 * Store middleware that handles a message and can pass it on through next.
 */
using System;

namespace Mitatix.App.Common.Redux
{
    public interface IMiddleware<T>
    {
        void Handle(IStore<T> store, Action<Message> next, Message message);
        void Initialize(IStore<T> store);
    }
}
