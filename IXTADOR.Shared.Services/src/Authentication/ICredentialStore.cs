/*
 * Holds two settable username and password pairs: one for the account and one for a proxy.
 */
namespace IXTADOR.Shared.Services.Authentication
{
    public interface ICredentialStore
    {
        string Username { get; set; }

        string Password { get; set; }

        string ProxyUsername { get; set; }

        string ProxyPassword { get; set; }
    }
}
