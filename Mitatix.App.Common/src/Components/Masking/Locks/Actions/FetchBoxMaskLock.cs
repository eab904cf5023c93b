/*
 * Async store action that asks the lock retriever for one box's masking lock. It dispatches
 * Started, then either Success or Failed, and opens the tray mask editor when the returned lock is
 * this user's. TrayLockState.IsRequestingLock is set by Started and cleared by Success or Failed,
 * so a second request cannot start while one is in flight.
 */
namespace Mitatix.App.Common.Components.Masking.Locks.Actions
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using IXTADOR.Shared.Services.Locks;
    using Mitatix.App.Common.Components.Masking.Locks.Messages;
    using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages;
    using Mitatix.App.Common.Redux;

    public class FetchBoxMaskLock : AsyncAction<AppState>
    {
        public FetchBoxMaskLock(
            string boxId,
            string boreholeId,
            ILockRetriever lockRetriever)
            : base(Type)
        {
            this._boxId = boxId;
            this._boreholeId = boreholeId;
            this._lockRetriever = lockRetriever;
        }

        private readonly string _boxId;
        private readonly string _boreholeId;
        private readonly ILockRetriever _lockRetriever;

        /// <summary>
        /// Hides the base Type, and the constructor passes this value to the base.
        /// </summary>
        public new const string Type = "FetchBoxMaskLock";

        public override async Task Execute(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            // if the state already has a request in progress, don't bother making another request
            if (getState().TrayLockState.IsRequestingLock)
                return;

            // Dispatched before the try, so the in-flight flag is set first; any later throw
            // reaches the catch, whose Failed message clears it.
            dispatch(new FetchBoxMaskLockStarted(this._boxId));
            try
            {
                // There are two awaits: the first gets the masking lock object for the box and the
                // second reads its data, and only the second receives the cancellation token.
                var response = await (await this._lockRetriever.GetMaskingLock(this._boxId)).GetLockData(
                                   cancellationToken);
                dispatch(
                    new FetchBoxMaskLockSuccess(
                        this._boxId,
                        this._boreholeId,
                        response,
                        DateTime.Now));
                if (response.IsMine)
                {
                    // The editor is opened with the box id carried by the response rather than the
                    // id requested.
                    dispatch(new NavigateToTrayMaskEditor(this._boreholeId, response.BoxId));
                }
            }
            catch (Exception ex)
            {
                dispatch(new FetchBoxMaskLockFailed(this._boxId, ex));
            }
        }
    }
}
