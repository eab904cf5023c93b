/*
 * Redux middleware that rebuilds the masking layers whenever tray mask editing is selected,
 * borehole details arrive, or the user navigates back to the tray mask selector. Each handled
 * message goes to `next` first, so the reducers have already updated `store.State` before this
 * code reads from it. The middleware then checks that the borehole is the current one where
 * relevant and that it has data. It then picks box or core layers from the image products and
 * dispatches a configured-layers message. All other messages pass through unchanged.
 */
using Mitatix.App.Common.Components.Masking.MaskingLayers.Messages;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;

namespace Mitatix.App.Common.Components.Masking.MaskingLayers
{
    /// <summary>
    /// Holds no fields, so all the context it uses comes from the store state and the incoming
    /// message.
    /// </summary>
    public class MaskingLayerConfigurationMiddleware : IMiddleware<AppState>
    {

        /// <summary>
        /// No setup is needed; `Handle` reads everything it needs from the store on each call.
        /// </summary>
        public void Initialize(IStore<AppState> store)
        {

        }

        public void Handle(IStore<AppState> store, System.Action<Message> next, Message message)
        {
            var eventType = message.MessageType;
            switch (eventType)
            {
                // This message carries its own project id and editing state, so those are used
                // directly instead of being read from `NavigationState`.
                case SelectTrayMaskEditing.Type:
                    // Pass the message along, so the reducer can update the state
                    next(message);
                    var selectTrayMaskEditing = message.To<SelectTrayMaskEditing>();

                    // Without data there are no image products to pick layers from, so the method
                    // stops here and dispatches nothing.
                    var boreholeState = store.State.GetBoreholeState(selectTrayMaskEditing.BoreholeId);
                    if (boreholeState == null || !boreholeState.HasData)
                    {
                        return;
                    }
                    ConfigureLayersForBorehole(store, selectTrayMaskEditing.ProjectId, boreholeState, selectTrayMaskEditing.EditingState);
                    break;

                // Details may arrive for any borehole, so layers are rebuilt only for the one that
                // navigation currently points at.
                case FetchBoreholeDetailsSuccess.Type:
                    // Pass the message along, so the reducer can update the state
                    next(message);
                    var fetchBoreholeDetailsSuccess = message.To<FetchBoreholeDetailsSuccess>();

                    // Check if we are editing this or some other borehole
                    if (store.State.NavigationState.BoreholeId != fetchBoreholeDetailsSuccess.BoreholeId)
                    {
                        return;
                    }

                    var successBoreholeState = store.State.GetBoreholeState(fetchBoreholeDetailsSuccess.BoreholeId);
                    if (successBoreholeState == null || !successBoreholeState.HasData)
                    {
                        return;
                    }

                    // The message carries no project or editing state, so both come from
                    // `NavigationState` after the reducer has run.
                    ConfigureLayersForBorehole(store, store.State.NavigationState.ProjectId, successBoreholeState, store.State.NavigationState.CurrentlyEditing);
                    break;

                // Returning to the selector rebuilds the layers for the current borehole from the
                // latest image products, using the same checks as a details fetch.
                case NavigateBackToTrayMaskSelector.Type:
                    // Pass the message along, so the reducer can update the state
                    next(message);
                    var navigateBackToTrayMaskSelector = message.To<NavigateBackToTrayMaskSelector>();

                    // Check if we are editing this or some other borehole
                    if (store.State.NavigationState.BoreholeId != navigateBackToTrayMaskSelector.BoreholeId)
                    {
                        return;
                    }

                    var navigateBackBoreholeState = store.State.GetBoreholeState(navigateBackToTrayMaskSelector.BoreholeId);
                    if (navigateBackBoreholeState == null || !navigateBackBoreholeState.HasData)
                    {
                        return;
                    }

                    ConfigureLayersForBorehole(store, store.State.NavigationState.ProjectId, navigateBackBoreholeState, store.State.NavigationState.CurrentlyEditing);
                    break;

                // Dispatch unknown messages as usual.
                default:
                    // Messages that need no layer setup just go on to the next middleware or
                    // reducer.
                    next(message);
                    break;
            }
        }

        /// <summary>
        /// Picks the layer extractor that matches the editing mode; any other `EditingState` value
        /// dispatches nothing. A null result, which happens when `ImageProducts` is null, also
        /// dispatches nothing. An empty collection is still dispatched, so listeners can receive
        /// "no layers".
        /// </summary>
        private void ConfigureLayersForBorehole(IStore<AppState> store, string projectId , BoreholeState boreholeState, NavigationState.EditingState editingState)
        {
            switch (editingState)
            {
                case NavigationState.EditingState.BoxMaskEditing:
                    // Get the correct masking layer and update the state

                    var boxMaskingLayers = boreholeState?.ImageProducts?.GetBoxMaskingLayers();

                    if (boxMaskingLayers != null)
                    {
                        // The borehole's `_id` is sent with the project id, so reducers can file
                        // the layers under the right borehole.
                        store.Dispatch(new BoxMaskingLayersConfiguredMessage(boxMaskingLayers, projectId , boreholeState._id));
                    }

                    break;

                case NavigationState.EditingState.CoreMaskEditing:
                    // Get the correct masking layer and update the state

                    var coreMaskingLayers = boreholeState?.ImageProducts?.GetCoreMaskingLayers();
                    if (coreMaskingLayers != null)
                    {
                        store.Dispatch(new CoreMaskingLayersConfiguredMessage(coreMaskingLayers, projectId , boreholeState._id));
                    }

                    break;
            }
        }
    }
}
