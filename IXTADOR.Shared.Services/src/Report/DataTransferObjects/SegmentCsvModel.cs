/*
 * Describes one segment as a flat CSV record: borehole and box labels, box and segment depth
 * ranges, the segment's start and end X and Y positions, an exclusion flag, pixel size, segment
 * width and the source image width and height. Each property carries a CsvOption whose second
 * argument runs from 0 to 14 in declaration order, one distinct value per property, so inserting a
 * column means renumbering the rest.
 */
using IXTADOR.Shared.Services.Files;

namespace IXTADOR.Shared.Services.Report.DataTransferObjects {
    public class SegmentCsvModel {
        [CsvOption(null, 0)]
        public string Borehole { get; set; }

        [CsvOption(null, 1)]
        public string Box { get; set; }

        [CsvOption(null, 2)]
        public double BoxStartDepth { get; set; }

        [CsvOption(null, 3)]
        public double BoxEndDepth { get; set; }

        [CsvOption(null, 4)]
        public double SegmentStartDepth { get; set; }

        [CsvOption(null, 5)]
        public double SegmentEndDepth { get; set; } 

        [CsvOption(null, 6)]
        public double SegmentStartPercX { get; set; } 

        [CsvOption(null, 7)]
        public double SegmentStartPercY { get; set; }

        [CsvOption(null, 8)]
        public double SegmentEndPercX { get; set; }

        [CsvOption(null, 9)]
        public double SegmentEndPercY { get; set; }
        
        [CsvOption(null, 10)]
        public bool IsExcluded { get; set; }

        [CsvOption(null, 11)]
        public double PixelSize { get; set; } 

        [CsvOption(null, 12)]
        public double SegmentWidthPerc
        {
            get;
            set;
        }

        /// <summary>
        /// The image size columns are integers, unlike the double-typed position and size columns
        /// before them.
        /// </summary>
        [CsvOption(null, 13)]
        public int OriginalImageWidth
        {
            get;
            set;
        }

        [CsvOption(null, 14)]
        public int OriginalImageHeight
        {
            get;
            set;
        }
    }
}
