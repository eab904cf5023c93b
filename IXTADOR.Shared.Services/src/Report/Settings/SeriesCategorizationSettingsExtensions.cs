/*
 * Builds default category lists for CategorizationSettings. The absolute version splits a series
 * range into equal bands coloured from the selected palette. The radial version builds unit-wide
 * bands mirrored around zero, named and coloured from CoreQualityLabel, and adds two open-ended
 * outer bands.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Report.SegmentReport;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

namespace IXTADOR.Shared.Services.Report.Settings;

public static class SeriesCategorizationSettingsExtensions
{
    public const int DefaultLegendCount = 10;

    /// <summary>
    /// Band i runs from From + i·delta to From + (i+1)·delta, where delta is the range width
    /// divided by the count. For example, a range of 0 to 50 with 10 bands gives delta 5, and band
    /// 2 spans 10 to 15 with percents 0.2 to 0.3.
    /// </summary>
    public static IList<CategorizationItem> CreateDefaultCategories(this CategorizationSettings settings,
        SeriesRange absoluteRange, int defaultLegendCount = DefaultLegendCount)
    {
        var categories = new List<CategorizationItem>();

        var colorPalette =
            ColorPaletteDisplayModel.ColorPalettes.FirstOrDefault(p => p.Title == settings.SelectedColorPalette) ??
            CategorizationSettings.DefaultColorPalette;

        // One colour per band is needed, because band i takes colours[i]; an unknown palette title
        // falls back to the default palette.
        var colours = ColourRanges.ColoursFromRange<SimpleColour>(defaultLegendCount, colorPalette.ColorPalette)
            .ToList();

        //now build some categories
        var absoluteFrom = absoluteRange.From;
        var absoluteTo = absoluteRange.To;

        var absoluteDelta = absoluteTo - absoluteFrom;
        // A zero-width range makes every band empty and every percent NaN through 0/0 in double
        // arithmetic. A count of 0 returns an empty list.
        var legendDelta = absoluteDelta / defaultLegendCount;

        for (var i = 0; i < defaultLegendCount; i++)
        {
            var cat = new CategorizationItem
            {
                BaseColour = colours[i],
                HasCustomTitle = false,
                Title = null,

                From = absoluteFrom + i * legendDelta,
                To = absoluteFrom + (i + 1) * legendDelta,

                FromPercent = i * legendDelta / absoluteDelta,
                ToPercent = (i + 1) * legendDelta / absoluteDelta,


                Mode = CategorizationMode.Absolute
            };

            categories.Add(cat);
        }

        return categories;
    }

    /// <summary>
    /// Band colours, titles and descriptions come from CoreQualityLabel by index.
    /// </summary>
    public static IList<CategorizationItem> CreateDefaultSegmentRadialCategories(this CategorizationSettings settings,
        int defaultLegendCount = DefaultLegendCount)
    {
        var categories = new List<CategorizationItem>();

        var colorPalette =
            ColorPaletteDisplayModel.ColorPalettes.FirstOrDefault(p => p.Title == settings.SelectedColorPalette) ??
            CategorizationSettings.DefaultColorPalette;

        // Integer division: the default of 10 gives 5, so the inner scale spans -5 to 5 and
        // legendDelta is 10/10 = 1. The count must be even and at most 10. An odd count leaves
        // fewer bands than the percent loop visits, and a larger count indexes past the six
        // labels.
        var defaultRadialLegendScale = defaultLegendCount / 2;

        var colours =
            ColourRanges
                .ColoursFromRange<SimpleColour>(defaultRadialLegendScale, colorPalette.ColorPalette)
                .ToList();

        double absoluteFrom = -defaultRadialLegendScale;
        double absoluteTo = defaultRadialLegendScale;

        var absoluteDelta = absoluteTo - absoluteFrom;
        var legendDelta = absoluteDelta / defaultLegendCount;

        // Each step adds a pair mirrored around zero with the same label; for example, i = 1 gives
        // 1 to 2 and -2 to -1, both Minor Variation.
        for (var i = 0; i < defaultRadialLegendScale; i++)
        {
            var positiveScale = new CategorizationItem
            {
                BaseColour = CoreQualityLabel.Labels[i].Color,
                HasCustomTitle = true,
                Title = CoreQualityLabel.Labels[i].Name,
                Description = CoreQualityLabel.Labels[i].Description,
                From = i * legendDelta,
                To = (i + 1) * legendDelta,
                Mode = CategorizationMode.Absolute
            };
            var negativeScale = new CategorizationItem
            {
                BaseColour = CoreQualityLabel.Labels[i].Color,
                HasCustomTitle = true,
                Title = CoreQualityLabel.Labels[i].Name,
                Description = CoreQualityLabel.Labels[i].Description,
                From = (-i - 1) * legendDelta,
                To = -i * legendDelta,
                Mode = CategorizationMode.Absolute
            };
            categories.Add(positiveScale);
            categories.Add(negativeScale);
        }

        // The catch-all bands below -scale and above +scale use the label at index scale, which is
        // Critical Outlier by default.
        var defaultScale = new CategorizationItem
        {
            BaseColour = CoreQualityLabel.Labels[defaultRadialLegendScale].Color,
            HasCustomTitle = true,
            Title = CoreQualityLabel.Labels[defaultRadialLegendScale].Name,
            Description = CoreQualityLabel.Labels[defaultRadialLegendScale].Description,
            From = double.NegativeInfinity,
            To = absoluteFrom,
            Mode = CategorizationMode.Absolute
        };

        var positiveInfiniteScale = new CategorizationItem
        {
            BaseColour = CoreQualityLabel.Labels[defaultRadialLegendScale].Color,
            HasCustomTitle = true,
            Title = CoreQualityLabel.Labels[defaultRadialLegendScale].Name,
            Description = CoreQualityLabel.Labels[defaultRadialLegendScale].Description,
            From = absoluteTo,
            To = double.PositiveInfinity,
            Mode = CategorizationMode.Absolute
        };


        // Sorting by From turns the interleaved pairs into ascending order, with -5 to -4 first
        // and 4 to 5 last by default.
        var sortedCategories = categories.OrderBy(x => x.From).ToList();

        // A percent is a position within the inner span; for example, band -5 to -4 gives 0 to
        // 0.1, and band 4 to 5 gives 0.9 to 1.
        for (var i = 0; i < defaultLegendCount; i++)
        {
            sortedCategories[i].FromPercent = absoluteDelta == 0 ? 0 : (sortedCategories[i].From - absoluteFrom) / absoluteDelta;
            sortedCategories[i].ToPercent = absoluteDelta == 0 ? 0 : (sortedCategories[i].To - absoluteFrom) / absoluteDelta;
        }

        // The outer bands are added after the percent pass, so they keep percent 0. The list holds
        // 12 entries by default.
        sortedCategories.Insert(0, defaultScale);
        sortedCategories.Add(positiveInfiniteScale);

        return sortedCategories;
    }
}
