/*
 * Gives each report layout a fixed number from 0 to 5 and a Display attribute. The Name repeats
 * the member name without spaces, and the Description explains the layout for a UI.
 */
using System.ComponentModel.DataAnnotations;

namespace IXTADOR.Shared.Services.Report
{
    /// <summary>
    /// Describes how the series inside a report are laid out relative to each other.
    /// </summary>
    public enum ReportPropertyType
    {
        /// <summary>
        /// Stackable is 0, so a ReportPropertyType that was never assigned reads as Stackable
        /// rather than as no layout.
        /// </summary>
        [Display(Name = "Stackable",
            Description =
                "Series inside the report are stacked on top of each other. This allows for easy comparison of the series and identification of trends and patterns.")]
        Stackable = 0,

        [Display(Name = "Overlay",
            Description =
                "Series inside the report are overlaid on top of each other. This allows for easy comparison of the series and identification of overlapping data points.")]
        Overlay = 1,

        [Display(Name = "SideBySide",
            Description =
                "Series inside the report are displayed side by side. This allows for easy comparison of the series and identification of differences between them.")]
        SideBySide = 2,


        /// <summary>
        /// Values 0 to 5 are contiguous, and a stored number outside that range still casts without
        /// error to an unnamed value.
        /// </summary>
        [Display(Name = "GridLayout",
            Description =
                "Series inside the report are displayed in a grid layout. This allows for organized presentation of multiple series in a tabular format.")]
        GridLayout = 3,

        [Display(Name = "DynamicZoom",
            Description =
                "Series inside the report supports dynamic zooming. This allows users to interactively focus on specific portions of the data by zooming in and out.")]
        DynamicZoom = 4,

        /// <summary>
        /// VisibleDataPoints is the last value, 5; because every value is explicit, appending a
        /// member leaves earlier stored numbers unchanged.
        /// </summary>
        [Display(Name = "VisibleDataPoints",
            Description =
                "Series inside the report are drawn from the data points in the visible range, so the display follows the visible depths.")]
        VisibleDataPoints = 5,
    }
}
