/*
 * Tracks the progress of one borehole rotation for the progress dialog. Reduce handles the
 * borehole start message and the three per-box messages, mutating the given instance and returning
 * it. A borehole start clears all box entries and counters; each box start adds one busy entry and
 * one active request; each rotated or failed message closes that entry. IsDone is true when no
 * request is active, and Status holds an error text until every box has succeeded. LastUpdated
 * moves on each handled message so observers can tell the state changed.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.BoxRotation
{
    public class RotateBoreholeState
    {
        public string BoreholeId { get; set; }

        public string BoreholeName { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// Also true before any box has started, since the counter starts at 0 and is reset to 0 by
        /// the borehole start message.
        /// </summary>
        public bool IsDone => this._activeRequestCount == 0;

        public Dictionary<string, BoxRotationState> BoxRotationStates { get; } = new Dictionary<string, BoxRotationState>();

        public DateTime LastUpdated { get; set; } = DateTime.Now;

        private int _activeRequestCount;

        private int _successCount;

        /// <summary>
        /// Number of boxes in the borehole, compared with the success count to decide when the
        /// failure status can be cleared.
        /// </summary>
        private int _boxCount;

        public static RotateBoreholeState Reduce(RotateBoreholeState inputState, Message message)
        {
            switch (message.MessageType)
            {
                case Messages.BoreholeRotationStartedMessage.Type:
                    {
                        Messages.BoreholeRotationStartedMessage a = message.To<Messages.BoreholeRotationStartedMessage>();

                        inputState.BoreholeId = a.BoreholeId;
                        inputState.BoxRotationStates.Clear();
                        inputState.BoreholeName = a.BoreholeName;
                        inputState._boxCount = a.BoxCount;
                        inputState._activeRequestCount = 0;
                        inputState._successCount = 0;
                        inputState.LastUpdated = DateTime.Now;

                        return inputState;
                    }
                // A retry of one box passes through here again, replacing that box's entry and
                // adding one more active request.
                case Messages.BoxRotationStartedMessage.Type:
                    {
                        Messages.BoxRotationStartedMessage a = message.To<Messages.BoxRotationStartedMessage>();
                        BoxRotationState s = new BoxRotationState
                        {
                            _id = a.BoxId,
                            BoxName = a.Box.Name,
                            Error = null,
                            Busy = true,
                            StartDepth = a.Box.BoxStart ?? 0,
                            Rotation = a.Rotation
                        };

                        inputState._activeRequestCount++;
                        inputState.BoxRotationStates[a.BoxId] = s;
                        inputState.LastUpdated = DateTime.Now;

                        return inputState;
                    }
                case Messages.BoxRotationFailed.Type:
                    {
                        Messages.BoxRotationFailed a = message.To<Messages.BoxRotationFailed>();

                        // Messages for boxes not started under this borehole are ignored and leave
                        // the counters untouched.
                        if (!inputState.BoxRotationStates.ContainsKey(a.BoxId))
                        {
                            return inputState;
                        }

                        BoxRotationState s = inputState.BoxRotationStates[a.BoxId];

                        s.Busy = false;
                        s.Error = a.Exception.NiceMessage();
                        inputState._activeRequestCount--;
                        // The status stays set until successes reach the box count, so one failure
                        // keeps it even while other boxes still succeed.
                        inputState.Status = "One or more boxes failed to rotate.";
                        inputState.BoxRotationStates[a.BoxId] = s;
                        inputState.LastUpdated = DateTime.Now;

                        return inputState;
                    }
                case Messages.BoxRotatedMessage.Type:
                    {
                        Messages.BoxRotatedMessage a = message.To<Messages.BoxRotatedMessage>();

                        if (!inputState.BoxRotationStates.ContainsKey(a.BoxId))
                        {
                            return inputState;
                        }

                        BoxRotationState s = inputState.BoxRotationStates[a.BoxId];

                        s.Busy = false;
                        s.Error = null;
                        inputState._activeRequestCount--;
                        inputState._successCount++;

                        // Example: with 3 boxes, two succeed and one fails, so successes are 2 and
                        // the status remains; a retry that succeeds makes it 3, equal to the box
                        // count, and the status clears.
                        if (inputState._successCount == inputState._boxCount)
                        {
                            inputState.Status = null;
                        }

                        inputState.BoxRotationStates[a.BoxId] = s;
                        inputState.LastUpdated = DateTime.Now;

                        return inputState;
                    }
            }

            return inputState;
        }
    }
}
