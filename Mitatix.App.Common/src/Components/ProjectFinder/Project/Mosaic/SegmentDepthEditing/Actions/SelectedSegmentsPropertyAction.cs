/*
 * Wraps one pending property change to an editable segment as an object that can be stored and
 * applied later. The three static factories each pair a segment and a new value with one of three
 * static delegates, which set the start depth, the end depth or the excluded flag. Each delegate
 * then marks the segment as edited. Nothing on the segment changes until Run is called, so a
 * caller can collect several of these and apply them together.
 */
using System;
using IXTADOR.Shared.Services;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.ViewModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Class holding a property that is being updated when a
    /// segment is edited.
    /// </summary>
    /// <typeparam name="T">Type of property that is being editing.</typeparam>
    public class SelectedSegmentsPropertyAction<T> : ISelectedSegmentsPropertiesAction
    {
        /// <summary>
        /// Writes the start depth exactly as given, with no rounding and no check against the end
        /// depth, then flags the segment as edited.
        /// </summary>
        private static Action<IEditableSegment, double> _updateStartDepth => (segment, startDepth) =>
        {
            segment.ActualStartDepth = startDepth;
            segment.SetSegmentAsEdited();
        };

        /// <summary>
        /// Same pattern as the start depth delegate, but for ActualEndDepth.
        /// </summary>
        private static Action<IEditableSegment, double> _updateEndDepth => (segment, endDepth) =>
        {
            segment.ActualEndDepth = endDepth;
            segment.SetSegmentAsEdited();
        };

        /// <summary>
        /// Sets the excluded flag and marks the segment edited even when the flag already had that
        /// value.
        /// </summary>
        private static Action<IEditableSegment, bool> _updateIsExcluded => (segment, isExcluded) =>
        {
            segment.IsExcluded = isExcluded;
            segment.SetSegmentAsEdited();
        };

        public Action<IEditableSegment, T> Action { get; }
        public IEditableSegment Segment { get; }
        public T Value { get; }

        /// <summary>
        /// Private, so instances can only come from the factories below, which pair each value with
        /// the delegate that matches its type.
        /// </summary>
        private SelectedSegmentsPropertyAction(Action<IEditableSegment, T> action,
            IEditableSegment segment, T value)
        {
            Action = action;
            Segment = segment;
            Value = value;
        }

        /// <summary>
        /// Invoke the stored action with its properties.
        /// </summary>
        public void Run()
        {
            // Calling Run again writes the same value again and marks the segment edited again.
            Action(Segment, Value);
        }

        /// <summary>
        /// The returned object is always closed over double, whatever T the factory is called
        /// through.
        /// </summary>
        public static ISelectedSegmentsPropertiesAction UpdateStartDepth(
            IEditableSegment segment, double start)
        {
            return new SelectedSegmentsPropertyAction<double>(_updateStartDepth, segment, start);
        }

        public static ISelectedSegmentsPropertiesAction UpdateEndDepth(
            IEditableSegment segment, double end)
        {
            return new SelectedSegmentsPropertyAction<double>(_updateEndDepth, segment, end);
        }

        public static ISelectedSegmentsPropertiesAction UpdateIsExcluded(
            IEditableSegment segment, bool isExcluded)
        {
            return new SelectedSegmentsPropertyAction<bool>(_updateIsExcluded, segment, isExcluded);
        }
    }
}
