/*
 * Factory methods that build the messages for starting, stopping and clearing errors in tray mask
 * editing. The edit request gets an `ILockRetriever` from the Mvx container each time it is called
 * and places it inside the `FetchBoxMaskLock` message it returns. Rotation requests go to the
 * `BoxRotation` action creator.
 */
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.Masking.BoxRotation;
using Mitatix.App.Common.Components.Masking.Locks.Actions;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages
{
    public static class ActionCreator
    {
        public static Message UserRequestToEditBoxMaskTrayImage(string boxId, string boreholeId)
        {
            // `ILockRetriever` must be registered with the Mvx container before this is called.
            var lockRetriever = Mvx.Resolve<ILockRetriever>();
            return new FetchBoxMaskLock(boxId, boreholeId, lockRetriever);
        }

        public static Message StopTrayMaskEditing()
        {
            return new StopTrayMaskEditing();
        }

        public static Message ClearBoxMaskEditingError()
        {
            return new ClearTrayMaskEditingError();
        }

        /// <summary>
        /// Delegates to the `BoxRotation` creator, which builds the message.
        /// </summary>
        internal static Message RotateBorehole<T>(MvxComponent<T> component, string boreholeId, int rotation)
        {
            return BoxRotation.ActionCreator.RotateBorehole(component, boreholeId, rotation);
        }
    }
}
