// Stands in for the desktop's credential storage: the sign-in pair is kept in memory for this run
// only (a remembered sign-in survives a restart through the token store alone); the proxy pair is
// kept through the data store, as the token store keeps the sign-in token, so it survives the
// restart that the proxy sign-in asks for. Clearing both proxy values deletes the saved copy.
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Wpf.Telemetries;

namespace Mitatix.App
{
    public class CredentialStore : ICredentialStore
    {
        private readonly JsonPersistor _persistor;
        private ProxyCredentials _proxy;

        public CredentialStore(IDataStore dataStore, IExternalAnalytics analytics)
        {
            _persistor = new JsonPersistor(dataStore, analytics);
        }

        /// <summary>Read when first used, as the token store reads the token.</summary>
        private ProxyCredentials Proxy => _proxy ?? (_proxy = _persistor.Get<ProxyCredentials>() ?? new ProxyCredentials());

        public string Username { get; set; }

        public string Password { get; set; }

        public string ProxyUsername
        {
            get { return Proxy.Username; }
            set
            {
                Proxy.Username = value;
                Persist();
            }
        }

        public string ProxyPassword
        {
            get { return Proxy.Password; }
            set
            {
                Proxy.Password = value;
                Persist();
            }
        }

        private void Persist()
        {
            if (_proxy.Username != null || _proxy.Password != null)
                _persistor.Save(_proxy);
            else
                _persistor.Delete(_proxy);
        }

        /// <summary>The proxy pair as it is saved.</summary>
        public class ProxyCredentials
        {
            public string Username { get; set; }

            public string Password { get; set; }
        }
    }
}
