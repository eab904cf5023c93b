/*
 * Carries out box layer actions for one box and sensor. It reads project, borehole and editing
 * mode from the store's navigation state once, at construction, so later navigation does not
 * change which tray it targets. CreateQaqcOverrideItem dispatches an override for that tray.
 * EqualsTray tests whether an identifier names the same project, borehole, box, sensor and editing
 * mode.
 */
using Mitatix.App.Common.Components.Masking.QualityAssurance;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Actions;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Dtos;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services;


namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing
{
    public class MaskingBoxLayerActionContainer : IBoxLayerActions
    {
        private readonly IStore<AppState> _store;
        private readonly string _projectId;
        private readonly string _boxId;
        private readonly Sensor _sensor;
        private readonly NavigationState.EditingState _editingState;

        public string BoreholeId { get; }

        public MaskingBoxLayerActionContainer(IStore<AppState> store, string boxId, Sensor sensor)
        {
            this._store = store;
            _projectId = store.State.NavigationState.ProjectId;
            BoreholeId = store.State.NavigationState.BoreholeId;
            _boxId = boxId;
            _sensor = sensor;
            _editingState = store.State.NavigationState.CurrentlyEditing;
        }


        /// <summary>
        /// Each read of this property returns a new delegate, and calling it dispatches one action
        /// carrying the given pass value.
        /// </summary>
        public System.Action<bool> CreateQaqcOverrideItem => (qaqc) =>
        {
            _store.Dispatch(ActionCreator.CreateQaqcOverrideItem(_projectId, BoreholeId, _boxId, _sensor, _editingState, qaqc));
        };

        /// <summary>
        /// All five fields must match for a tray to count as this one.
        /// </summary>
        public System.Func<TrayObjectIdentifier, bool> EqualsTray => (tray) =>
            tray.ProjectId == _projectId &&
            tray.BoreholeId == BoreholeId &&
            tray.BoxId == _boxId &&
            tray.Sensor == _sensor &&
            tray.EditingState == _editingState;
    }
}
