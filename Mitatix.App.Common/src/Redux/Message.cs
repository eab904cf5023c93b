using IXTADOR.Shared.Services.General.Extensions;

namespace Mitatix.App.Common.Redux
{
    /// <summary>
    /// Messages are used in the Redux store to describe asynchronous functions that
    /// update the Redux Store.
    /// 
    /// The MessageType type is used by the Redux system to find AsyncReducer instances that are registered
    /// to handle the messages.
    /// </summary>
    public abstract class Message
    {
        protected Message(string messageType)
        {
            MessageType = messageType;
        }
        /// <summary>
        /// Key used to find the reducers registered for this message.
        /// </summary>
        public string MessageType { get; }

        /// <summary>
        /// Unchecked cast: throws InvalidCastException if the message is not a T.
        /// </summary>
        public T To<T>() where T : Message => (T)this;
    }
}
