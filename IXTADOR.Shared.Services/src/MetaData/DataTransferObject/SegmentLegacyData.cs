/*
 * Plain data classes with no logic: a legacy segment record with PascalCase names, a two-value
 * class, and a save record whose camelCase property names become the JSON keys as written when
 * serialized with default settings.
 */
namespace IXTADOR.Shared.Services.MetaData.DataTransferObject
{
    // ReSharper disable once InconsistentNaming
    public class SegmentLegacyData
    {
        public int ProjectID { get; set; }
        public int BoreholeID { get; set; }
        /// <summary>
        /// BoxId and SegmentId are nullable, so a missing value stays distinct from 0, while
        /// ProjectID and BoreholeID are always plain integers.
        /// </summary>
        public int? BoxId { get; set; }
        public double AveBoreholeCoreRun { get; set; }
        public double AveChannelsInBorehole { get; set; }
        public double AveProjectPixelSize { get; set; }
        public int B { get; set; }
        public int ChannelsInBox { get; set; }
        public double EndDepth { get; set; }
        public int G { get; set; }
        public bool IsExcluded { get; set; }
        public bool IsInFeet { get; set; }
        /// <summary>
        /// The start and end percentages are strings here, whereas the save format holds four
        /// separate double values split into X and Y.
        /// </summary>
        public string PercentEnd { get; set; }
        public string PercentStart { get; set; }
        public int PixelEndX { get; set; }
        public int PixelEndY { get; set; }
        public double PixelSizeMm { get; set; }
        public int PixelStartX { get; set; }
        public int PixelStartY { get; set; }
        public int R { get; set; }
        public int SegmentFileId { get; set; }
        public int? SegmentId { get; set; }
        public int SegmentWidth { get; set; }
        public double StartDepth { get; set; }
    }

    public class SegmentOriginalImageDimensions
    {
        public int w { get; set; }
        public int h { get; set; }
    }

    public class SegmentSaveFormat
    {
        /// <summary>
        /// The leading underscore and lowercase names are kept in the serialized JSON, because no
        /// attributes rename these properties.
        /// </summary>
        public string _id { get; set; }
        /// <summary>
        /// Ids are strings in the save format, while the legacy record holds the project, borehole
        /// and box ids as integers.
        /// </summary>
        public string boxId { get; set; }
        public string boreholeId { get; set; }
        public string projectId { get; set; }
        public string clientId { get; set; }
        public double startDepth { get; set; }
        public double endDepth { get; set; }
        public double percentEndX { get; set; }
        public double percentStartX { get; set; }
        public double percentEndY { get; set; }
        public double percentStartY { get; set; }
        public double pixelSizeMM { get; set; }
        public double averageBoreholeCoreRun { get; set; }
        public double averageChannelsInBorehole { get; set; }
        public double averageProjectPixelSize { get; set; }
        public int segmentWidth { get; set; }
        public int pixelStartX { get; set; }
        public int pixelStartY { get; set; }
        public int pixelEndX { get; set; }
        public int pixelEndY { get; set; }
        /// <summary>
        /// Colour is held as three separate integer properties.
        /// </summary>
        public int redColourValue { get; set; }
        public int greenColourValue { get; set; }
        public int blueColourValue { get; set; }
        public int channelsInBox { get; set; }
        public bool isExcluded { get; set; }
        public bool inFeet { get; set; }
    }
}
