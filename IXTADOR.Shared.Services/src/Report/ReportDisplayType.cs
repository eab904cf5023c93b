/*
 * Names the kinds of chart a report can be drawn as. Each kind has a fixed number and a Display
 * attribute whose Name and Description can be read by reflection to label it in a UI. Display
 * names are not unique: three stacked types and their Uncompiled counterparts share the same Name
 * and Description, so a lookup by label cannot recover the member. Several member names also
 * differ from their labels; for example, XyScatter is shown as Point.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace IXTADOR.Shared.Services.Report
{
    /// <summary>
    /// Values are persisted, so existing numbers must not be renumbered. The declaration order does
    /// not follow the numbering; for example, StackedBoundary is 14.
    /// </summary>
    public enum ReportDisplayType
    {
        #region General Graph

        /// <summary>
        /// None is 0, so default(ReportDisplayType) and any field left unset read as None.
        /// </summary>
        [Display(Name = "None", Description = "No visualization applied")]
        None = 0,

        [Display(Name = "Stacked Mountains", Description = "Visualizes multiple data series as overlapping filled areas, creating a layered mountain-like appearance")]
        StackedMountain = 1,

        /// <summary>
        /// Declared among the stacked types but numbered 14, so a stored 14 casts to
        /// StackedBoundary; its Uncompiled counterpart is 15, not 12 or 13.
        /// </summary>
        [Display(Name = "Stacked Boundary", Description = "Shows multiple data series as stacked areas with defined boundaries")]
        StackedBoundary = 14,

        [Display(Name = "Stacked Bars", Description = "Displays multiple data series as rectangular bars stacked vertically, with each bar representing a category")]
        StackedBar = 2,

        [Display(Name = "Mountain", Description = "Represents a single data series as a filled area chart, resembling a mountain silhouette")]
        Mountain = 3,

        [Display(Name = "Line", Description = "Displays data points connected by straight lines, ideal for showing trends over time")]
        Line = 4,

        /// <summary>
        /// The label Point differs from the member name XyScatter, so the text from ToString and
        /// the text from the Display Name do not match; the same holds for ScatterLine, shown as
        /// Point-Line.
        /// </summary>
        [Display(Name = "Point", Description = "Plots individual data points on a two-dimensional graph without connecting lines")]
        XyScatter = 5,

        [Display(Name = "Point-Line", Description = "Combines individual data points with connecting lines, balancing detail and trend visualization")]
        ScatterLine = 6,

        [Display(Name = "Bars", Description = "Represents data using rectangular bars with heights proportional to the values they represent")]
        Bar = 7,

        [Display(Name = "Bubble", Description = "Plots data points as circles (bubbles) with size representing a third data dimension")]
        Bubble = 8,

        #endregion

        /// <summary>
        /// This value stays defined because stored data may still contain 9, so the number must not
        /// be reused.
        /// </summary>
        [Display(Name = "Heatmap", Description = "Represents data values as colours in a two-dimensional grid")]
        [Obsolete("Heatmap is deprecated and should not be used in new code. It is kept for historical purposes.")]
        Heatmap = 9,

        [Display(Name = "Band", Description = "Displays the area between two lines, typically used to show a range or interval between two related data series")]
        Band = 10,

        /// <summary>
        /// Labelled Symmetry Band although the member is BandIntersect, so searching the source for
        /// the label text will not find this member name.
        /// </summary>
        [Display(Name = "Symmetry Band", Description = "Shows mean-centered shaded area between two series, with one inverted, to highlight when trends move together or apart")]
        BandIntersect = 11,

        #region Uncompiled Values

        /// <summary>
        /// StackedMountain 1, StackedBar 2 and StackedBoundary 14 pair with
        /// UncompiledStackedMountain 12, UncompiledStackedBar 13 and UncompiledStackedBoundary 15.
        /// Each pair carries identical Display attributes, so only the number tells a compiled
        /// value from an uncompiled one.
        /// </summary>
        [Display(Name = "Stacked Mountains", Description = "Visualizes multiple data series as overlapping filled areas, creating a layered mountain-like appearance")]
        UncompiledStackedMountain = 12,

        [Display(Name = "Stacked Bars", Description = "Displays multiple data series as rectangular bars stacked vertically, with each bar representing a category")]
        UncompiledStackedBar = 13,

        [Display(Name = "Stacked Boundary", Description = "Shows multiple data series as stacked areas with defined boundaries")]
        UncompiledStackedBoundary = 15,

        #endregion
        
        /// <summary>
        /// This is the newest value, so new members must take numbers above 16.
        /// </summary>
        [Display(Name = "Band Best Fit", Description = "Shows the best fit line for two series, to highlight when trends move together or apart")]
        BandBestFit = 16,

        /// <summary>
        /// GRAPH is the only all-capital member name, so case-sensitive parsing of the text Graph
        /// does not match it.
        /// </summary>
        [Display(Name = "Graph", Description = "Plots the report's series as a graph whose look is set by the report settings")]
        GRAPH = 17,

        [Display(Name = "Vertical Bars", Description = "Displays each series as vertical bars, stacked when stacking is on")]
        VerticalBar = 18,

        [Display(Name = "Step", Description = "Draws each series as flat steps between its sample depths, stacked when stacking is on")]
        Step = 19,

        /// <summary>
        /// The 2D members 20 to 25 come in plain and Overlay forms, and by their descriptions only
        /// the Overlay forms can be normalized.
        /// </summary>
        [Display(Name = "Line 2D", Description = "Displays the series as overlaid lines")]
        Line2d = 20,

        [Display(Name = "Step 2D", Description = "Displays the series as overlaid steps")]
        Step2d = 21,

        [Display(Name = "Stacked Step 2D", Description = "Displays the series as steps stacked on top of each other")]
        StackedStep2d = 22,

        [Display(Name = "Overlay Line 2D", Description = "Displays the series as lines that can be stacked or normalized")]
        OverlayLine2d = 23,

        [Display(Name = "Overlay Step 2D", Description = "Displays the series as steps that can be stacked or normalized")]
        OverlayStep2d = 24,

        [Display(Name = "Overlay Stacked Step 2D", Description = "Displays the series as stacked steps that can be normalized")]
        OverlayStackedStep2d = 25,

        [Display(Name = "Histogram", Description = "Shows how often the values of a series fall into each range")]
        Histogram = 26,

        /// <summary>
        /// Depth and Elevation variants are separate members, 27 and 28 here and 29 and 30 for chip
        /// lines, so the choice of vertical axis is carried by the value itself.
        /// </summary>
        [Display(Name = "Stratigraphy (Depth)", Description = "Shows the report as a stratigraphic column against depth")]
        StratigraphyDepth = 27,

        [Display(Name = "Stratigraphy (Elevation)", Description = "Shows the report as a stratigraphic column against elevation")]
        StratigraphyElevation = 28,

        [Display(Name = "Chip Line (Depth)", Description = "Shows chip report intervals as a line against depth")]
        LineChipReportDepth = 29,

        [Display(Name = "Chip Line (Elevation)", Description = "Shows chip report intervals as a line against elevation")]
        LineChipReportElevation = 30,

        [Display(Name = "Coloured Line", Description = "Displays a line coloured by its values")]
        ColouredLine = 31,

        [Display(Name = "Table", Description = "Lists the report values in a table")]
        Table = 32,

        /// <summary>
        /// Colon 33, ColonByValue 34, ColonByError 35 and ColouredColon 37 share the Colon wording
        /// in their labels, with DoubleShaded 36 numbered between them.
        /// </summary>
        [Display(Name = "Colon", Description = "Displays the values as a colon")]
        Colon = 33,

        [Display(Name = "Colon By Value", Description = "Displays the values as a colon coloured by value")]
        ColonByValue = 34,

        [Display(Name = "Colon By Error", Description = "Displays the values as a colon coloured by error")]
        ColonByError = 35,

        [Display(Name = "Double Shaded", Description = "Shades the areas on both sides of a line")]
        DoubleShaded = 36,

        /// <summary>
        /// 37 is the highest number in the enum, so the next free value for a new member is 38.
        /// </summary>
        [Display(Name = "Coloured Colon", Description = "Displays the values as a coloured colon")]
        ColouredColon = 37
    }
}
