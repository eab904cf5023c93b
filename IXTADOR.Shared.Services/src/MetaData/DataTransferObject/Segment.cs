/*
 * Describes one segment of a box image: start and end depths, its position as both percentages and
 * pixel coordinates, an RGB colour, exclusion and feet flags, borehole and project averages, and
 * sensors. It implements ISegment, whose StartDepth, EndDepth and Percent* values
 * SegmentDepthCalculationService reads to map depths to image positions. Unlike the depth-point
 * types, MetaDataTransferContext carries no JsonIgnore attribute here.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.DataTransferObjects;

namespace IXTADOR.Shared.Services.MetaData.DataTransferObject
{
    public class Segment : IMetaDataTransferContext, ISegment
    {
        public string _id { get; set; }
        public string BoxId { get; set; }
        public string BoreholeId { get; set; }
        public string ProjectId { get; set; }
        public string ClientId { get; set; }
        public double AverageBoreholeCoreRun { get; set; }
        public double AverageChannelsInBorehole { get; set; }
        public double AverageProjectPixelSize { get; set; }
        public int BlueColourValue { get; set; }
        public int ChannelsInBox { get; set; }
        /// <summary>
        /// StartDepth may be larger than EndDepth; the depth service treats both orders.
        /// </summary>
        public double EndDepth { get; set; }
        public int GreenColourValue { get; set; }
        public bool IsExcluded { get; set; }
        public bool InFeet { get; set; }
        public double PercentEndX { get; set; }
        public double PercentEndY { get; set; }
        public double PercentStartX { get; set; }
        public double PercentStartY { get; set; }
        public int PixelEndX { get; set; }
        public int PixelEndY { get; set; }
        public double PixelSizeMm { get; set; }
        public int PixelStartX { get; set; }
        public int PixelStartY { get; set; }
        public int RedColourValue { get; set; }
        public int SegmentWidth { get; set; }
        public double StartDepth { get; set; }
        public SegmentLegacyData LegacyData { get; set; }
        public MetaDataTransferContext MetaDataTransferContext { get; set; }
        public SegmentOriginalImageDimensions originalDimensions { get; set; }
        public List<Sensor> Sensors { get; set; }
    }
}
