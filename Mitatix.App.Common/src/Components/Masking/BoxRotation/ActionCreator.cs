/*
 * Builds rotation messages for boxes and boreholes. The store, the box metadata read model, the
 * view-model loader and the dispatcher are all resolved from the Mvx container at call time, so
 * callers pass only ids or state. The string overload looks up the box in the current store state
 * and then delegates to the BoxState overload.
 */
using IXTADOR.Shared.Services.MetaData;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Windows.Threading;
using Mitatix.App.Common.Components.Masking.BoxRotation.Actions;

namespace Mitatix.App.Common.Components.Masking.BoxRotation
{
    public class ActionCreator
    {
        public static Message RotateBox(string boxId, int rotation)
        {
            var store = Mvx.Resolve<IStore<AppState>>();
            var box = AppStateSelectors.GetBox(store.State, boxId);

            return RotateBox(box, rotation);
        }

        public static Message RotateBox(ProjectFinder.Project.Mosaic.Boxes.BoxState box, int rotation)
        {
            var boxRepo = Mvx.Resolve<IBoxMetaDataReadModel>();
            return new RotateBoxAction(box, rotation, boxRepo);
        }

        /// <summary>
        /// The borehole is read from the store state at the moment of the call and passed, with the
        /// component and the resolved services, to an action typed like the component.
        /// </summary>
        public static Message RotateBorehole<T>(MvxComponent<T> component, string boreholeId, int rotation)
        {
            var viewModelLoader = Mvx.Resolve<IMvxViewModelLoader>();
            var dispatcher = Mvx.Resolve<Dispatcher>();
            var store = Mvx.Resolve<IStore<AppState>>();

            var borehole = AppStateSelectors.GetBorehole(store.State, boreholeId);
            return new RotateBoreholeAction<T>(component, viewModelLoader, dispatcher, borehole, rotation);
        }
    }
}
