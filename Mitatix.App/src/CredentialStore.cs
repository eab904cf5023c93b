// Stands in for the desktop's credential storage: the sign-in and proxy pairs are kept in memory
// for this run only (a remembered sign-in survives a restart through the token store alone).
using IXTADOR.Shared.Services.Authentication;

namespace Mitatix.App
{
    public class CredentialStore : ICredentialStore
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string ProxyUsername { get; set; }

        public string ProxyPassword { get; set; }
    }
}
