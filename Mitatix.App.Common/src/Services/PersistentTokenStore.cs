using IXTADOR.Shared.Services.Authentication.Jwt;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Wpf.Telemetries;

namespace Mitatix.App.Common.Services
{
    /// <summary>
    /// Keeps the sign-in token in memory and, while PersistToken is set, on disk through the data
    /// store, so a remembered sign-in survives a restart. The saved copy is read when the token or
    /// the flag is first used, not at construction: the startup screen's sign-in check builds the
    /// store before it moves the storage folder that a new storage root asks for. A token found on
    /// disk comes back with PersistToken set; clearing either the token or the flag deletes the
    /// saved copy.
    /// </summary>
    public class PersistentTokenStore : ITokenStore
    {
        private readonly JsonPersistor _persistor;
        private JwtToken _token;
        private bool _persistToken;
        private bool _read;

        public PersistentTokenStore(IDataStore dataStore, IExternalAnalytics analytics)
        {
            _persistor = new JsonPersistor(dataStore, analytics);
        }

        public JwtToken Token
        {
            get { Read(); return _token; }
            set
            {
                Read();
                _token = value;
                Persist();
            }
        }

        public bool PersistToken
        {
            get { Read(); return _persistToken; }
            set
            {
                Read();
                _persistToken = value;
                Persist();
            }
        }

        private void Read()
        {
            if (_read)
                return;
            _read = true;
            _token = _persistor.Get<JwtToken>();
            _persistToken = _token != null;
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
