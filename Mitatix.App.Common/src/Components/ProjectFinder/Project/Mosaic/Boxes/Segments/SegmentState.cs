using System.Collections.Generic;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments
{
    using System;

    using Newtonsoft.Json;

    /// <summary>
    /// One segment of a box image, with its depth range and its pixel and percentage position. It
    /// is a value type, so copies are independent of each other.
    /// </summary>
    public struct SegmentState : ISegment
    {
        public string _id { get; set; }

        /// <summary>
        /// The depth from the top of the core
        /// </summary>
        public double StartDepth { get; set; }

        /// <summary>
        /// The depth from the top of the core
        /// </summary>
        public double EndDepth { get; set; }

        /// <summary>
        /// The width of the segment being dislpayed
        /// </summary>
        public int SegmentWidth { get; set; }

        /// <summary>
        /// The percentage from the left hand side of the box
        /// </summary>
        [JsonConverter(typeof(RoundingJsonConverter), 4)]
        public double PercentStartX { get; set; }

        /// <summary>
        /// The percentage from the left hand side of the box
        /// </summary>
        [JsonConverter(typeof(RoundingJsonConverter), 4)]
        public double PercentEndX { get; set; }

        /// <summary>
        /// The percentage from the top of the box
        /// </summary>
        [JsonConverter(typeof(RoundingJsonConverter), 4)]
        public double PercentStartY { get; set; }

        /// <summary>
        /// The percentage from the top of the box
        /// </summary>
        [JsonConverter(typeof(RoundingJsonConverter), 4)]
        public double PercentEndY { get; set; }

        /// <summary>
        /// The width in mm of a pixel in the segment
        /// </summary>
        public double PixelSizeMm { get; set; }

        /// <summary>
        /// The Pixel starting point for the segment
        /// </summary>
        public int PixelStartX { get; set; }

        /// <summary>
        /// The Pixel starting point for the segment
        /// </summary>
        public int PixelStartY { get; set; }

        /// <summary>
        /// The Pixel ending point for the segment
        /// </summary>
        public int PixelEndX { get; set; }

        /// <summary>
        /// The Pixel ending point for the segment
        /// </summary>
        public int PixelEndY { get; set; }

        /// <summary>
        /// Colour channel values for the segment, with no range enforced here.
        /// </summary>
        public int RedColourValue { get; set; }

        public int GreenColourValue { get; set; }

        public int BlueColourValue { get; set; }

        /// <summary>
        /// True if the segment is not being used.
        /// </summary>
        public bool IsExcluded { get; set; }

        /// <summary>
        /// Calculates the percentage width of the segment
        /// </summary>
        public double PercentWidth => this.PercentEndX - this.PercentStartX;

        /// <summary>
        /// The +1 counts both end rows, so a single-row segment has a length of 1 pixel. Like the
        /// metre length below, it is not serialised.
        /// </summary>
        [JsonIgnore]
        public int SegmentLengthInPixels => System.Math.Abs(this.PixelEndY - this.PixelStartY) + 1;

        /// <summary>
        /// Absolute value, so reversed depth order still gives a positive length.
        /// </summary>
        [JsonIgnore]
        public double SegmentLengthInMeters => System.Math.Abs(this.EndDepth - this.StartDepth);

        /// <summary>
        /// Calculates the percentage height of the segment
        /// </summary>
        public double PercentHeight => this.PercentEndY - this.PercentStartY;

        public string BoxId { get; set; }

        public string BoreholeId { get; set; }

        public string ProjectId { get; set; }

        public string ClientId { get; set; }

        /// <summary>
        /// Mean Channel Length in Project
        /// </summary>
        public double AverageBoreholeCoreRun { get; set; }

        /// <summary>
        /// Mean Channels in Project
        /// </summary>
        public double AverageChannelsInBorehole { get; set; }

        /// <summary>
        /// Mean Pixel Size in Project
        /// </summary>
        public double AverageProjectPixelSize { get; set; }

        /// <summary>
        /// Number of Channels in Box
        /// </summary>
        public int ChannelsInBox { get; set; }

        /// <summary>
        /// The image should be diplayed in feet and inches
        /// </summary>
        public bool InFeet { get; set; }

        public List<Sensor> Sensors { get; set; }

        /// <summary>
        /// Gives "Base" when no sensors are set. This value can then serve as a key.
        /// </summary>
        public string SensorsKey => this.Sensors != null ? this.Sensors.SensorArrayKey() : "Base";

        /// <summary>
        /// Copies every ISegment member into a new SegmentState. The Sensors list is assigned, so
        /// both objects refer to the same list.
        /// </summary>
        public static SegmentState ConvertToSegmentState(ISegment segment)
        {
            return new SegmentState
            {
                _id = segment._id,
                StartDepth = segment.StartDepth,
                EndDepth = segment.EndDepth,
                SegmentWidth = segment.SegmentWidth,
                PercentStartX = segment.PercentStartX,
                PercentEndX = segment.PercentEndX,
                PercentStartY = segment.PercentStartY,
                PercentEndY = segment.PercentEndY,
                PixelSizeMm = segment.PixelSizeMm,
                PixelStartX = segment.PixelStartX,
                PixelStartY = segment.PixelStartY,
                PixelEndX = segment.PixelEndX,
                PixelEndY = segment.PixelEndY,
                RedColourValue = segment.RedColourValue,
                GreenColourValue = segment.GreenColourValue,
                BlueColourValue = segment.BlueColourValue,
                IsExcluded = segment.IsExcluded,
                BoxId = segment.BoxId,
                BoreholeId = segment.BoreholeId,
                ProjectId = segment.ProjectId,
                ClientId = segment.ClientId,
                AverageBoreholeCoreRun = segment.AverageBoreholeCoreRun,
                AverageChannelsInBorehole = segment.AverageChannelsInBorehole,
                AverageProjectPixelSize = segment.AverageProjectPixelSize,
                ChannelsInBox = segment.ChannelsInBox,
                InFeet = segment.InFeet, 
                Sensors = segment.Sensors,
        };
        }
    }
}
