/*
 * Turns a QA/QC override for one box and sensor into an UpdateQualityAssurance action dispatched
 * to the app store. The service holds no state of its own, so any change happens through the
 * store's handling of that action.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ProductOverride;
using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Actions;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Services
{
    public class QaqcStateUpdateService : IQaqcStateUpdateService
    {
        private IStore<AppState> _store;

        public QaqcStateUpdateService(IStore<AppState> store)
        {
            _store = store;
        }

        public void UpdateQaqcState(string boxId, Sensor sensorId, OverrideQaqcDataObject overrideObject)
        {
            _store.Dispatch(new UpdateQualityAssurance(boxId, sensorId, overrideObject));
        }
    }
}
