/*
 * Middleware that, after a message has gone through the rest of the pipeline, recomputes
 * pixel-size statistics and per-segment errors and warnings for one borehole. It only acts on the
 * listed segment-changing message types. For these it stores the average and standard deviation of
 * pixel size on the borehole segment state, gathers every editable segment from all its boxes and
 * sorts them by depth. Each segment then has its error and warning dictionaries cleared and
 * rebuilt, and its Colour set. Errors are checked only against nearby segments in sorted order,
 * and the state objects are changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class SegmentDepthEditingMiddleware : IMiddleware<AppState>
    {
        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            // The message is passed on first, so the state read next already reflects it.
            next(message);
            var segmentsState = store.State.SegmentDepthEditingState;
            switch (message.MessageType)
            {
                case "SplitSegmentSuccess":
                case "CombineSegmentsSuccess":
                case "BoxSegmentsSaveSuccess":
                case "DeleteSegmentSuccess":
                case "SelectSegmentDepthEditing":
                case "UpdateAllSelectedSegmentsPropertiesSuccess":
                case "UpdateContinuousSegmentsSuccess":
                case "FetchBoreholeDepthInfoSucceeded":
                case "FetchBoxSegmentsSuccess":
                    // These message types are expected to implement IBoreholeSpecific to supply
                    // the borehole id.
                    var boreholeId = (message as IBoreholeSpecific).BoreholeId;
                    var borehole = segmentsState.GetBoreholeSegmentState(boreholeId);
                    SetBoreholeStatistics(borehole);
                    ApplyBoreholeStatisticsToSegments(borehole);
                    break;
            }
        }

        /// <summary>
        /// The statistics must be stored before the per-segment pass, because SetPixelSizeWarning
        /// reads them from the borehole.
        /// </summary>
        private static void SetBoreholeStatistics(BoreholeSegmentState borehole)
        {
            var averagePixelSize = borehole.CalculateAveragePixelSizeMm();
            var standardDeviationPixelSize = borehole.CalculateStandardDeviationPixelSizeMm();

            borehole.AveragePixelSize = averagePixelSize;
            borehole.StandardDeviationPixelSize = standardDeviationPixelSize;
        }

        private static void ApplyBoreholeStatisticsToSegments(BoreholeSegmentState borehole)
        {
            var allEditableSegmentBoxes = borehole.Boxes.Values.ToList();
            var combinedEditableSegmentList = new List<IEditableSegment>();
            foreach (var box in allEditableSegmentBoxes)
            {
                combinedEditableSegmentList.AddRange(box.EditableSegments.Object);
            }

            // StartDepth plus EndDepth is twice the midpoint, so segments are ordered by centre
            // depth. For example, 10–12 (sum 22) comes before 11–14 (sum 25).
            var orderedList = combinedEditableSegmentList.OrderBy(x => x.StartDepth + x.EndDepth).ToList();

            SetWarningsAndErrors(orderedList, borehole);
        }

        private static void SetWarningsAndErrors(List<IEditableSegment> segments, BoreholeSegmentState borehole)
        {
            for (int i = 0; i < segments.Count; i++)
            {
                SetSegmentErrors(segments[i], segments, i);
                SetWarnings(segments[i], borehole);
            }
        }

        private static void SetSegmentErrors(IEditableSegment segment, List<IEditableSegment> segments, int segmentIndex)
        {
            segment.Errors.Clear();
            // The window runs from index i−5 to i+4, clamped to the list. For example, index 18 of
            // 20 checks indices 13 to 19 except 18, so overlaps with segments further away in
            // sorted order are not found.
            var startOfCheckIndex = segmentIndex - 5 >= 0 ? segmentIndex - 5 : 0;
            var endOfCheckIndex = segmentIndex + 5 <= segments.Count ? segmentIndex + 5 : segments.Count;

            for (int i = startOfCheckIndex; i < endOfCheckIndex; i++)
            {
                if (i != segmentIndex)
                {
                    // Only the first error of each kind is kept; once one is found, the remaining
                    // neighbours are not checked for it.
                    if (!segment.Errors.ContainsKey(SegmentError.DepthOverlap))
                    {
                        var depthError = DoDepthsOverlap(segment, segments[i]);
                        if (depthError != null)
                        {
                            segment.Errors.Add(SegmentError.DepthOverlap, depthError);
                        }
                    }

                    if (!segment.Errors.ContainsKey(SegmentError.Encapsulated))
                    {
                        var encapsulatedError = IsSegmentEncapsulated(segment, segments[i]);
                        if (encapsulatedError != null)
                        {
                            segment.Errors.Add(SegmentError.Encapsulated, encapsulatedError);
                        }
                    }
                }
            }
        }

        private static void SetWarnings(IEditableSegment segment, BoreholeSegmentState borehole)
        {
            // Because the dictionary was just cleared, the ContainsKey checks below always pass.
            // Each check may set Colour, so a zero-area colour overrides a concurrent-size colour,
            // which overrides the deviation colour.
            segment.Warnings.Clear();

            if (!segment.Warnings.ContainsKey(SegmentWarning.PixelSize))
            {
                var pixelWarning = SetPixelSizeWarning(segment, borehole);
                if (pixelWarning != null)
                {
                    segment.Warnings.Add(SegmentWarning.PixelSize, pixelWarning);
                }
            }

            if (!segment.Warnings.ContainsKey(SegmentWarning.ConcurrentPixelSize))
            {
                var concurrentPixelWarning = SetConcurrentPixelSizeWarning(segment, borehole);
                if (concurrentPixelWarning != null)
                {
                    segment.Warnings.Add(SegmentWarning.ConcurrentPixelSize, concurrentPixelWarning);
                }
            }

            if (!segment.Warnings.ContainsKey(SegmentWarning.ZeroArea))
            {
                var zeroAreaWarning = SetZeroAreaWarning(segment, borehole);
                if (zeroAreaWarning != null)
                {
                    segment.Warnings.Add(SegmentWarning.ZeroArea, zeroAreaWarning);
                }
            }
        }

        private static string SetPixelSizeWarning(IEditableSegment segment, BoreholeSegmentState borehole)
        {
            // This is a z-score. For example, a pixel size of 0.125 with an average of 0.10 and a
            // deviation of 0.01 gives 2.5, which warns "Pixel standard deviation 2.50". A score of
            // exactly ±2 does not warn, but the colour is always set.
            var standardDeviation = (segment.PixelSizeMm - borehole.AveragePixelSize) / borehole.StandardDeviationPixelSize;
            segment.Colour = SegmentColours.GetStandardDeviationColor(standardDeviation);
            if (standardDeviation < -2 || 2 < standardDeviation)
            {
                return "Pixel standard deviation " + string.Format("{0:0.00}", standardDeviation);
            }
            else
            {
                return null;
            }
        }

        private static string SetConcurrentPixelSizeWarning(IEditableSegment segment, BoreholeSegmentState borehole)
        {
            var concurrentSegments = borehole.GetConcurrentSegments(segment.BoxId, segment);
            var pixelSize = segment.PixelSizeMm;
            // Concurrent segments that differ in pixel size by more than 0.0002 in the same unit
            // trigger the warning.
            if (concurrentSegments.Any(x => Math.Abs(x.PixelSizeMm - pixelSize) > 0.0002))
            {
                segment.Colour = SegmentColours.GetConcurrentPixelSizeWarningColor();
                return "Concurrent pixel size";
            }

            return null;
        }

        private static string SetZeroAreaWarning(IEditableSegment segment, BoreholeSegmentState borehole)
        {
            // The area is in percent coordinates, and its absolute value is taken so that reversed
            // start and end values count the same. For example, a width of 0.5 with a height of 0
            // counts as zero area.
            if (Math.Abs((segment.PercentEndX - segment.PercentStartX) * (segment.PercentEndY - segment.PercentStartY)) < 0.000001)
            {
                segment.Colour = SegmentColours.GetZeroAreaWarningColor();
                return "Zero area";
            }

            return null;
        }

        /// <summary>
        /// An identical non-degenerate span counts as an overlap. Otherwise an overlap means one of
        /// the compare segment's ends lies strictly inside this span. For example, 10–20 against
        /// 15–25 overlaps, but 10–20 against 20–30 only touches and does not.
        /// </summary>
        private static string DoDepthsOverlap(IEditableSegment segment, IEditableSegment compareSegment)
        {
            if (segment._id == compareSegment._id)
            {
                return null;
            }

            if (segment.StartDepth == compareSegment.StartDepth && segment.EndDepth == compareSegment.EndDepth &&
                segment.StartDepth != segment.EndDepth && !segment.IsExcluded && !compareSegment.IsExcluded)
            {
                return "Depth overlap " + compareSegment.Name;
            }

            // The else branch handles reversed spans where Start is greater than End. A
            // zero-length span or an excluded segment finds no overlap there, because of the
            // strict bounds and the IsExcluded checks.
            if (segment.StartDepth < segment.EndDepth && !segment.IsExcluded)
            {
                if ((segment.StartDepth < compareSegment.StartDepth && compareSegment.StartDepth < segment.EndDepth && !compareSegment.IsExcluded && !segment.IsExcluded) ||
                    (segment.StartDepth < compareSegment.EndDepth && compareSegment.EndDepth < segment.EndDepth && !compareSegment.IsExcluded && !segment.IsExcluded))
                {
                    return "Depth overlap " + compareSegment.Name;
                }
            }
            else
            {
                if ((segment.EndDepth < compareSegment.StartDepth && compareSegment.StartDepth < segment.StartDepth && !compareSegment.IsExcluded && !segment.IsExcluded) ||
                    (segment.EndDepth < compareSegment.EndDepth && compareSegment.EndDepth < segment.StartDepth && !compareSegment.IsExcluded && !segment.IsExcluded))
                {
                    return "Depth overlap " + compareSegment.Name;
                }
            }

            return null;
        }

        private static string IsSegmentEncapsulated(IEditableSegment segment, IEditableSegment compareSegment)
        {
            // Only segments in the same box are compared for encapsulation.
            if (segment._id == compareSegment._id || segment.BoxId != compareSegment.BoxId)
            {
                return null;
            }

            // The bounds are inclusive, so two identical pixel rectangles mark each other as
            // encapsulated. IsExcluded is not considered here.
            if (compareSegment.PixelStartX <= segment.PixelStartX &&
                segment.PixelEndX <= compareSegment.PixelEndX &&
                compareSegment.PixelStartY <= segment.PixelStartY &&
                segment.PixelEndY <= compareSegment.PixelEndY)
            {
                return "Segment is encapsulated " + compareSegment.Name;
            }

            return null;
        }

        /// <summary>
        /// No setup is needed; all the work happens in Handle.
        /// </summary>
        public void Initialize(IStore<AppState> store)
        {
        }
    }
}
