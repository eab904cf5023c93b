/*
 * Holds what a view needs to draw one segment depth report: the segment states given at
 * construction, plus the pixel mode, pixel sizes, report range, report and series. All setters
 * except those of Series and Segments are internal.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.SegmentReport;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Models {
    public class SegmentReportDisplayModel {
        public PixelMode PixelMode { get; internal set; }
        /// <summary>
        /// This value is nullable, unlike ProjectPixelSize, so a borehole can have no pixel size of
        /// its own.
        /// </summary>
        public double? BoreholePixelSize { get; internal set; }
        public double ProjectPixelSize { get; internal set; }
        public ReportRange ReportRange { get; internal set; }
        public SegmentDepthReport Report { get; internal set; }
        public SegmentDepthSeries Series { get; set; }
        public List<SegmentState> Segments { get; set; }

        public SegmentReportDisplayModel(List<SegmentState> segments) {
            this.Segments = segments;
        }
    }
}
