/*
 * Immutable event carrying a username, set once in the constructor.
 */
namespace IXTADOR.Shared.Services.Authentication.Events
{
    public class AuthenticationSuccessEvent
    {
        public AuthenticationSuccessEvent(string username)
        {
            Username = username;
        }

        public string Username { get; }
    }
}
