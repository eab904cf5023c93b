/*
 * Contract for publishing an event object of any type; the generic parameter lets callers pass
 * plain classes.
 */
namespace IXTADOR.Shared.Services
{
    public interface IMessenger
    {
        void Publish<T>(T @event);
    }
}
