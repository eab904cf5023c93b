/*
 * Declares one segment record: ids linking it to a box, borehole, project and client, a start and
 * end depth, bounds given both as percentages and as pixels, an RGB colour, an exclusion flag,
 * several averages, and a list of sensors. Every member has a getter and a setter, so implementers
 * stay mutable.
 */
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.MetaData.DataTransferObject
{
   public interface ISegment
    {
        string _id { get; set; }

        string BoxId { get; set; }

        string BoreholeId { get; set; }

        string ProjectId { get; set; }

        string ClientId { get; set; }

        double StartDepth { get; set; }

        double EndDepth { get; set; }

        /// <summary>
        /// The percentage bounds sit beside integer pixel bounds further down, and nothing in the
        /// interface keeps the two sets in step.
        /// </summary>
        double PercentEndX { get; set; }

        double PercentStartX { get; set; }

        double PercentEndY { get; set; }

        double PercentStartY { get; set; }

        int SegmentWidth { get; set; }

        int PixelStartX { get; set; }
        int PixelStartY { get; set; }
        int PixelEndX { get; set; }
        int PixelEndY { get; set; }
        double PixelSizeMm { get; set; }

        int RedColourValue { get; set; }

        int GreenColourValue { get; set; }

        int BlueColourValue { get; set; }

        bool IsExcluded { get; set; }

        double AverageBoreholeCoreRun { get; set; }

        double AverageChannelsInBorehole { get; set; }

        double AverageProjectPixelSize { get; set; }

        int ChannelsInBox { get; set; }

        bool InFeet { get; set; }

        List<Sensor> Sensors { get; set; }
    }
}
