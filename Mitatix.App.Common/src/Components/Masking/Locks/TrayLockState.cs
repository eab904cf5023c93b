/*
 * Reducer state for box masking locks, tracking whether a lock fetch is in flight.
 */
namespace Mitatix.App.Common.Components.Masking.Locks
{
    using System;

    using IXTADOR.Shared.Services.Locks;
    using Mitatix.App.Common.Components.Masking.Locks.Messages;
    using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages;
    using Mitatix.App.Common.Redux;

    public class TrayLockState
    {
        public string UnlockedBoxId { get; private set; }

        public bool IsRequestingLock { get; private set; }

        /// <summary>
        /// Mutates and returns the same instance rather than a copy. Started sets IsRequestingLock
        /// and Success or Failed clears it, so FetchBoxMaskLock.Execute skips new requests in
        /// between. Any other message type returns the state unchanged.
        /// </summary>
        public static TrayLockState Reduce(TrayLockState inputState, Message message)
        {
            switch (message.MessageType)
            {
                case FetchBoxMaskLockSuccess.Type:
                    message.To<FetchBoxMaskLockSuccess>();
                    inputState.IsRequestingLock = false;
                    break;
                case FetchBoxMaskLockFailed.Type:
                    message.To<FetchBoxMaskLockFailed>();
                    inputState.IsRequestingLock = false;
                    break;
                case FetchBoxMaskLockStarted.Type:
                    message.To<FetchBoxMaskLockStarted>();
                    inputState.IsRequestingLock = true;
                    break;
            }

            return inputState;
        }
    }
}
