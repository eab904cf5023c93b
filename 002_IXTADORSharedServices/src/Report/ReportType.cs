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
        Boundary = 6
    }
}
