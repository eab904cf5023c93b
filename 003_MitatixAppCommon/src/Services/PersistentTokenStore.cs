using IXTADOR.Shared.Services.Authentication.Jwt;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Wpf.Telemetries;

namespace Mitatix.App.Common.Services
{
    /// <summary>
    /// Keeps the sign-in token in memory and, while PersistToken is set, on disk through the data
    /// store, so a remembered sign-in survives a restart. A token found on disk at start comes back
    /// with PersistToken set; clearing either the token or the flag deletes the saved copy.
    /// </summary>
    public class PersistentTokenStore : ITokenStore
    {
        private readonly JsonPersistor _persistor;
        private JwtToken _token;
        private bool _persistToken;

        public PersistentTokenStore(IDataStore dataStore, IExternalAnalytics analytics)
        {
            _persistor = new JsonPersistor(dataStore, analytics);
            _token = _persistor.Get<JwtToken>();
            _persistToken = _token != null;
        }

        public JwtToken Token
        {
            get { return _token; }
            set
            {
                _token = value;
                Persist();
            }
        }

        public bool PersistToken
        {
            get { return _persistToken; }
            set
            {
                _persistToken = value;
                Persist();
            }
        }

        private void Persist()
        {
            if (_persistToken && _token != null)
                _persistor.Save(_token);
            else
                _persistor.Delete(_token);
        }
    }
}
