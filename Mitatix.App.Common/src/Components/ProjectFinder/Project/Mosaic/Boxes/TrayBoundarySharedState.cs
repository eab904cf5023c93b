/*
 * Keeps a single process-wide drag session for a tray boundary depth in static fields that every
 * listener shares. Start anchors a new range at one depth, and StartMoving begins moving an
 * existing boundary. UpdateDepth then clamps each new depth to the given limits and recomputes
 * either the range or the moving depth. Every change notifies all registered handlers. Cancel or
 * Complete resets the session, reports the outcome to onDone and notifies once more.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components.BoundaryData;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    public static class TrayBoundarySharedState
    {
        public static double StartDepth()
        {
            return _startDepth;
        }

        public static double EndDepth()
        {
            return _endDepth;
        }

        public static bool Paused { get; set; }

        public static bool IsMoving { get; private set; }

        public static double? MovingDepth => _movingDepth;

        public static CrossReportDisplayItem BoundaryToDepthChanging { get; private set; }
        public static CrossReportDisplayItem BoundaryFromDepthChanging { get; private set; }

        /// <summary>
        /// Adding the same delegate twice is ignored. A new listener is called at once, so it can
        /// read the current state right away.
        /// </summary>
        public static void Listen(Action handle)
        {
            if (_handlers.Contains(handle))
            {
                return;
            }
            _handlers.Add(handle);
            handle();
        }

        public static void StopListen(Action handle)
        {
            _handlers.Remove(handle);
        }

        /// <summary>
        /// Handlers run in the order they were registered. A handler must not call Listen or
        /// StopListen while it is being notified, because changing the list inside the foreach
        /// throws.
        /// </summary>
        private static void Notify()
        {
            foreach (var handle in _handlers)
            {
                handle();
            }
        }

        public static void Start(
            double depth,
            double min,
            double max,
            Action<bool> onDone)
        {
            _originalDepth = depth;
            _endDepth = depth;
            _startDepth = depth;
            _min = min;
            _max = max;
            _onDone = onDone;
      
            Notify();
        }

        /// <summary>
        /// Unlike Start, this leaves the start and end depths as they were. It only sets the moving
        /// depth and the boundaries being changed.
        /// </summary>
        public static void StartMoving(
            double depth,
            double min,
            double max,
            CrossReportDisplayItem boundaryWithToMoving,
            CrossReportDisplayItem boundaryWithFromMoving, 
            Action<bool> onDone)
        {
            _originalDepth = depth;
            _movingDepth = depth;
            _min = min;
            _max = max;

            BoundaryToDepthChanging = boundaryWithToMoving;
            BoundaryFromDepthChanging = boundaryWithFromMoving;
            IsMoving = true;

            _onDone = onDone;
            Notify();
        }

        public static void UpdateDepth(double newDepth)
        {
            if (!HasStarted())
            {
                return;
            }

            // Clamping applies min first and max last, so if min is greater than max the result is
            // max.
            if (newDepth < _min)
            {
                newDepth = _min;
            }

            if (newDepth > _max)
            {
                newDepth = _max;
            }

            var difference = _originalDepth - newDepth;

            if (IsMoving)
            {
                // A new depth within 0.001 of the origin snaps back to the exact original value.
                if (difference > 0.001 || difference < -0.001)
                {
                    _movingDepth = newDepth;
                }
                else
                {
                    _movingDepth = _originalDepth.Value;
                }
            }
            else
            {
                // Difference is the origin minus the new depth, so the range always runs from the
                // smaller to the larger value and stays anchored at the origin; a move of 0.02 or
                // less collapses it to the origin. Example: with origin 10, a new depth of 9.5
                // gives 0.5, so start is 9.5 and end is 10; a new depth of 10.01 gives -0.01, so
                // both stay 10.
                if (difference > 0.02)
                {
                    _startDepth = newDepth;
                    _endDepth = _originalDepth.Value;
                }
                else if (difference < -0.02)
                {
                    _startDepth = _originalDepth.Value;
                    _endDepth = newDepth;
                }
                else
                {
                    _startDepth = _originalDepth.Value;
                    _endDepth = _originalDepth.Value;
                }
            }

            Notify();
        }

        public static bool HasStarted()
        {
            return _originalDepth != null;
        }

        public static void Cancel()
        {
            Stop(false);
        }

        public static void Complete()
        {
            Stop(true);
        }

        private static void Stop(bool completed)
        {
            IsMoving = false;

            BoundaryToDepthChanging = null;
            BoundaryFromDepthChanging = null;

            _originalDepth = null;
            _startDepth = 0.0;
            _endDepth = 0.0;

            _min = double.MinValue;
            _max = double.MaxValue;

            // onDone runs after the state has been reset and before listeners are notified, so
            // inside it HasStarted is false and IsMoving is false.
            _onDone?.Invoke(completed);

            Notify();
        }

        private static double _startDepth;
        private static double _endDepth;
        private static double? _originalDepth;

        private static double? _movingDepth;

        private static double _min = double.MinValue;
        private static double _max = double.MaxValue;

        private static readonly List<Action> _handlers = new List<Action>();

        private static Action<bool> _onDone;
    }
}
