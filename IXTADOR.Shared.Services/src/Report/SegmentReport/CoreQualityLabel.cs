/*
 * Fixed, ordered scale of six core-quality labels, each pairing a name, range text, description
 * and colour with symmetric numeric bounds. The bounds widen by one per entry, from ±1 up to
 * unbounded. The default radial categorization reads these entries by position, so both their
 * order and their count carry meaning.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Colour;

namespace IXTADOR.Shared.Services.Report.SegmentReport;

public class CoreQualityLabel
{
    /// <summary>
    /// Bounds are cumulative: each entry's bounds enclose every earlier entry's. The band an entry
    /// alone describes, shown in its Range text, therefore lies between its own bounds and the
    /// previous entry's. For a value of 2.5, the first entry whose bounds contain it is Moderate
    /// Deviation at index 2. The last entry's infinite bounds contain any finite value.
    /// </summary>
    public static List<CoreQualityLabel> Labels { get; } = new()
    {
        new CoreQualityLabel
        {
            Name = "Optimal Range",
            Range = "(-1 to 1)",
            Description = "Core samples within ideal parameters. Perfect for analysis and interpretation.",
            Color = SimpleColour.Green,
            LowerBound = -1,
            UpperBound = 1
        },
        new CoreQualityLabel
        {
            Name = "Minor Variation",
            Range = "(-2 to -1 or 1 to 2)",
            Description =
                "Slight deviations from expected values. Generally acceptable but may warrant a closer look.",
            Color = SimpleColour.YellowGreen,
            LowerBound = -2,
            UpperBound = 2
        },
        new CoreQualityLabel
        {
            Name = "Moderate Deviation",
            Range = "(-3 to -2 or 2 to 3)",
            Description =
                "Noticeable discrepancies from the norm. Requires careful examination and may indicate " +
                "minor geological variations or drilling adjustments.",
            Color = SimpleColour.Yellow,
            LowerBound = -3,
            UpperBound = 3
        },
        new CoreQualityLabel
        {
            Name = "Significant Anomaly",
            Range = "(-4 to -3 or 3 to 4)",
            Description =
                "Substantial deviations that may signify important geological features or potential drilling issues. " +
                "Detailed investigation recommended.",
            Color = SimpleColour.Orange,
            LowerBound = -4,
            UpperBound = 4
        },
        new CoreQualityLabel
        {
            Name = "Extreme Variation",
            Range = "(-5 to -4 or 4 to 5)",
            Description =
                "Major discrepancies from expected values. Strong indicators of significant geological anomalies or " +
                "serious drilling problems. Immediate attention required.",
            Color = SimpleColour.Red,
            LowerBound = -5,
            UpperBound = 5
        },
        new CoreQualityLabel
        {
            Name = "Critical Outlier",
            Range = "(Beyond -5 or 5)",
            Description =
                "Exceptional deviations demanding urgent examination. May represent crucial geological discoveries or " +
                "critical operational issues requiring immediate action.",
            Color = SimpleColour.DarkRed,
            LowerBound = double.NegativeInfinity,
            UpperBound = double.PositiveInfinity
        }
    };

    /// <summary>
    /// This is a single static list shared by every caller, so changing an entry here changes it
    /// everywhere the labels are read.
    /// </summary>
    public string Name { get; set; }
    public string Range { get; set; }
    public string Description { get; set; }
    public SimpleColour Color { get; set; }
    /// <summary>
    /// Only the last entry uses infinities. The others are whole numbers, which match the unit-wide
    /// bands of the default radial categories.
    /// </summary>
    public double LowerBound { get; set; }
    public double UpperBound { get; set; }
}
