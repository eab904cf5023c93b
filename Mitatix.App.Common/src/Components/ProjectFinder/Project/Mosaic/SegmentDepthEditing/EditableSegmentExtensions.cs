using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
   public static class EditableSegmentExtensions
   {
      public static void AssignBoxValues(this IEnumerable<IEditableSegment> segments, BoxState box)
      {
         var order = 1;
         // Ordering by StartDepth + EndDepth sorts by segment midpoint without dividing by two;
         // Order is 1-based and follows that sort, not the input order.
         foreach (var segment in segments.OrderBy(x => x.StartDepth + x.EndDepth))
         {
            segment.Order = order;
            segment.BoxName = box.Name;
            segment.BoxRotation = box.Rotation;
            order += 1;
         }
      }

      public static double GetPixelSize(this IEditableSegment editableSegment)
      {
         // Depth per pixel in depth units, signed; the +1 counts both end rows, so PixelStartY 0
         // to PixelEndY 99 is 100 pixels. Equal start and end rows still give one pixel, never
         // zero.
         return (editableSegment.EndDepth - editableSegment.StartDepth) / (editableSegment.PixelEndY - editableSegment.PixelStartY + 1);
      }

      public static void SetPixelSize(this IEditableSegment editableSegment, double startDepth, double endDepth)
      {
         // Absolute values make reversed depths or rows give the same size. Example: depths 10.0
         // to 10.5 over rows 0 to 499 give 0.5 / 500 * 1000 = 1.0 mm, rounded to 5 decimals.
         editableSegment.PixelSizeMm = Math.Round(Math.Abs(endDepth - startDepth) / (Math.Abs(editableSegment.PixelEndY - editableSegment.PixelStartY) + 1) * 1000d, 5);
      }

      public static void SetPixelSize(this IEditableSegment editableSegment)
      {
         editableSegment.SetPixelSize(editableSegment.StartDepth, editableSegment.EndDepth);
      }

      public static void SetSegmentAsEdited(this IEditableSegment editableSegment)
      {
         // Only the first edit moves the state from Unedited to Changed; any other state is kept,
         // but a render is requested every time.
         if (editableSegment.Edited == EditState.Unedited)
         {
            editableSegment.Edited = EditState.Changed;
         }
         editableSegment.RequiresRender = true;
      }

      /// <summary>
      /// Calculate the average pixel size in mm for all valid and invalidated segments by using a scaled (by segment size) average of the pixel size of each individual segment.
      /// </summary>
      public static double CalculateAveragePixelSizeMm(this BoreholeSegmentState borehole)
      {
         return borehole.CalculateAveragePixelSize() * 1000d;
      }

      /// <summary>
      /// Calculate the standard deviation in pixel size in mm for all valid and invalidated segments.
      /// </summary>
      public static double CalculateStandardDeviationPixelSizeMm(this BoreholeSegmentState borehole)
      {
         return borehole.CalculateStandardDeviationPixelSize() * 1000d;
      }

      /// <summary>
      /// Calculate the average pixel size for all valid and invalidated segments by using a scaled (by segment size) average of the pixel size of each individual segment.
      /// </summary>
      private static double CalculateAveragePixelSize(this BoreholeSegmentState borehole)
      {
         var segments = new List<IEditableSegment>();
         foreach (var boxSegmentState in borehole.Boxes.Values)
         {
            // Excluded segments never enter the average or the deviation.
            foreach (var segment in boxSegmentState.EditableSegments.Object.Where(x => !x.IsExcluded))
            {
               segments.Add(segment);
            }
         }

         return segments.CalculateAveragePixelSize();
      }

      /// <summary>
      /// Calculate the standard deviation in pixel size for all valid and invalidated segments.
      /// </summary>
      private static double CalculateStandardDeviationPixelSize(this BoreholeSegmentState borehole)
      {
         var segments = new List<IEditableSegment>();
         foreach (var boxSegmentState in borehole.Boxes.Values)
         {
            foreach (var segment in boxSegmentState.EditableSegments.Object.Where(x => !x.IsExcluded))
            {
               segments.Add(segment);
            }
         }

         return segments.CalculateStandardDeviationPixelSize();
      }

      private static double CalculateAveragePixelSize(this List<IEditableSegment> segments)
      {
         // An empty list returns 0 rather than dividing by a zero total.
         if (segments.Count == 0)
         {
            return 0;
         }

         double divideByTotalVolume = 0;
         double divideByTotalArea = 0;

         for (var i = 0; i < segments.Count; i++)
         {
            var areaPerSection = Math.Abs(segments[i].PixelEndY - segments[i].PixelStartY) + 1;
            divideByTotalArea += areaPerSection;

            var depthPerSection = Math.Abs(segments[i].EndDepth - segments[i].StartDepth);
            divideByTotalVolume += depthPerSection;
         }
         // This is total depth over total pixels, which equals each segment's pixel size weighted
         // by its pixel count. Example: 1.0 over 1000 px and 0.5 over 250 px give 1.5 / 1250 =
         // 0.0012.
         return divideByTotalVolume / divideByTotalArea;
      }

      private static double CalculateStandardDeviationPixelSize(this List<IEditableSegment> segments)
      {
         if (segments.Count == 0)
         {
            return 0;
         }

         var average = CalculateAveragePixelSize(segments);

         double totalWeightedDeviation = 0;
         double weightedVarianceSum = 0;

         for (var i = 0; i < segments.Count; i++)
         {
            // The segment's depth length is the weight here.
            var depthLength = Math.Abs(segments[i].EndDepth - segments[i].StartDepth);

            var segmentPixelSize = depthLength / (Math.Abs(segments[i].PixelEndY - segments[i].PixelStartY) + 1);

            // Weights by depth length while the mean above weights by pixel count, so the two
            // statistics use different weights.
            weightedVarianceSum += depthLength * Math.Pow(segmentPixelSize - average, 2);
            totalWeightedDeviation += depthLength;
         }

         // If every included segment has zero depth length the total weight is zero and the result
         // is NaN.
         return Math.Sqrt(weightedVarianceSum / totalWeightedDeviation);
      }

      public static List<EditableSegment> ConvertToEditableSegments(this IEnumerable<ISegment> segments, BoxState box)
      {
         // Sorted by midpoint before conversion, and AssignBoxValues sorts again the same way, so
         // Order matches list position.
         var output = segments.OrderBy(x => x.StartDepth + x.EndDepth).Select(x => x.Convert<EditableSegment, ISegment>()).ToList();
         output.AssignBoxValues(box);
         return output;
      }
   }
}
