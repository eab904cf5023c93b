/*
 * Rotates a single box by sending its new orientation to the box metadata service and reports the
 * outcome as messages: a started message first, then either a rotated or a failed message for the
 * same box id. Failure is reported both when the service returns an exception and when the call
 * throws, so the reducer can close the started entry in either case.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.MetaData;
using Mitatix.App.Common.Components.Masking.BoxRotation.Messages;

namespace Mitatix.App.Common.Components.Masking.BoxRotation.Actions
{
    public class RotateBoxAction : AsyncAction<AppState>
    {
        public const string Type = "RotateBoxAction";

        /// <summary>
        /// The absolute angle to store, not a delta; the borehole action has already added it to
        /// the box's rotation and wrapped it.
        /// </summary>
        private readonly int _rotation;

        private readonly BoxState _boxState;

        private readonly IBoxMetaDataReadModel _boxMetaData;

        public RotateBoxAction(BoxState boxState, int rotation, IBoxMetaDataReadModel boxMetaData) : base(Type)
        {
            this._boxState = boxState;
            this._rotation = rotation;
            this._boxMetaData = boxMetaData;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            dispatch(new BoxRotationStartedMessage(this._boxState, this._rotation));

            try
            {
                // A non-null result is treated as failure and sent on as the error; null means the
                // new orientation was saved.
                var ex = await this._boxMetaData.UpdateBoxOrientation(this._boxState._id, this._rotation);
                if (ex != null)
                {
                    dispatch(new BoxRotationFailed(this._boxState._id, ex));
                }
                else
                {
                    dispatch(new BoxRotatedMessage(this._boxState._id, this._rotation));
                }
            }
            catch (Exception e)
            {
                dispatch(new BoxRotationFailed(this._boxState._id, e));
            }
        }
    }
}
