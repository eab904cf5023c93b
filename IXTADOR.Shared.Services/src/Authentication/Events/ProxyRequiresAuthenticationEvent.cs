/*
 * Marker event with no data; its type alone is the message.
 */
namespace IXTADOR.Shared.Services.Authentication.Events
{
    public class ProxyRequiresAuthenticationEvent
    {
    }
}
