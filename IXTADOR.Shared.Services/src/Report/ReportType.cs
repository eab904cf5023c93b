/*
 * Numbers the report kinds, with CoreLog at -1, None at 0 and the rest from 1 to 18. Every member
 * except None has a Display attribute whose Name and Description are the same text. Declaration
 * order does not follow the numbers, since CoreLog is declared between Class and ThreeBand.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace IXTADOR.Shared.Services.Report
{
    /// <summary>
    /// CoreLog is -1, which keeps it outside the positive range used by the other types. Boundary
    /// shares the display name Class with Class itself.
    /// </summary>
    public enum ReportType
    {
        /// <summary>
        /// None has no Display attribute, so code that reads DisplayAttribute by reflection gets no
        /// attribute for it.
        /// </summary>
        None = 0,
        [Display(Description = "Multiple Series Selection", Name = "Multiple Series Selection")]
        MultiSeriesSelection = 1,
        [Display(Description = "Single Series Selection", Name = "Single Series Selection")]
        SingleSeriesSelection = 2,
        [Display(Description = "Class", Name = "Class")]
        Class = 3,
        [Display(Description = "Core log", Name = "Core log")]
        CoreLog = -1,
        [Display(Description = "Three Band", Name = "Three Band")]
        ThreeBand = 4,
        [Display(Description = "Segment Report", Name = "Segment Report")]
        SegmentReport = 5,
        [Display(Description = "Class", Name = "Class")]
        Boundary = 6,
        [Display(Description = "Clustered Core Log", Name = "Clustered Core Log")]
        ClusteredCoreLog = 7,
        /// <summary>
        /// The label is Fingerprint while the member is FingerPrint, which matters for
        /// case-sensitive parsing.
        /// </summary>
        [Display(Description = "Fingerprint", Name = "Fingerprint")]
        FingerPrint = 8,
        [Display(Description = "Annotation Boundary", Name = "Annotation Boundary")]
        AnnotationBoundary = 9,
        [Display(Description = "Calculated Export", Name = "Calculated Export")]
        CalculatedExport = 10,
        [Display(Description = "Depth", Name = "Depth")]
        Depth = 11,
        [Display(Description = "Interval", Name = "Interval")]
        Interval = 12,
        [Display(Description = "Custom", Name = "Custom")]
        Custom = 13,
        [Display(Description = "Standard", Name = "Standard")]
        Standard = 14,
        [Display(Description = "Grout Volume By Depth", Name = "Grout Volume By Depth")]
        GroutVolumeByDepth = 15,
        [Display(Description = "Grout Rate By Time", Name = "Grout Rate By Time")]
        GroutRateByTime = 16,
        /// <summary>
        /// The two ScalarLine members use underscores in their names, so their ToString text,
        /// ScalarLine_WithConstantNaNGaps and ScalarLine_WithoutNaNGaps, differs from their spaced
        /// labels.
        /// </summary>
        [Display(Description = "Scalar Line With Constant NaN Gaps", Name = "Scalar Line With Constant NaN Gaps")]
        ScalarLine_WithConstantNaNGaps = 17,
        [Display(Description = "Scalar Line Without NaN Gaps", Name = "Scalar Line Without NaN Gaps")]
        ScalarLine_WithoutNaNGaps = 18
    }
}
