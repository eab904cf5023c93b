/*
 * Immutable event carrying a failure reason and a WasIncorrectCredential flag, both fixed once in
 * the constructor.
 */
namespace IXTADOR.Shared.Services.Authentication.Events
{
    public class AuthenticationFailedEvent
    {
        public string Reason { get; private set; }

        public bool WasIncorrectCredential { get; private set; }

        public AuthenticationFailedEvent(string reason, bool wasIncorrectCredential)
        {
            Reason = reason;
            WasIncorrectCredential = wasIncorrectCredential;
        }
    }
}
