using System;

namespace IXTADOR.Shared.Services.Authentication
{
    /// <summary>
    /// Thrown when no valid token can be had for a request; the message is the reason.
    /// </summary>
    public class AuthenticationFailedException : Exception
    {
        public AuthenticationFailedException(string message) : base(message)
        {
        }
    }
}
