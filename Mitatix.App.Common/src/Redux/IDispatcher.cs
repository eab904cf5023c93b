/*
 * Sends a message into the Redux-style store.
 */
namespace Mitatix.App.Common.Redux
{
    public interface IDispatcher
    {
        void Dispatch(Message message);
    }
}
