using IXTADOR.Shared.Services.Report.Settings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mitatix.App.Common.UserControls
{
    public static class MultiSliderItemExtensions
    {
        public static ObservableCollection<MultiSliderItem> ToMultiSliderItems(this IEnumerable<CategorizationItem> items)
        {
            if (items == null) return null;
            // The object initialiser sets Title before Mode, so the title's generated text is
            // built in Absolute mode at that point; Title is set after MineralColorResolver is
            // null, so no recommendations are produced.
            return new ObservableCollection<MultiSliderItem>(items.Select(x => new MultiSliderItem
            {
                From = x.From,
                To = x.To,
                BaseColour = x.BaseColour,
                Title = x.Title,
                FromPercent = x.FromPercent,
                ToPercent = x.ToPercent,
                Mode = x.Mode,
                CustomColour = x.CustomColour,
                SelectedTab = x.CustomColourSource,
                JsonColor = x.JsonColour
            }));
        }
        /// <summary>
        /// Title writes the generated range text when there is no custom title, so the result
        /// stores text even where HasCustomTitle is false. JsonColor is not copied back.
        /// </summary>
        public static List<CategorizationItem> ToCategorizationItem(this IEnumerable<MultiSliderItem> editableItems)
        {
            if (editableItems == null) return null;
            var out_obj = new List<CategorizationItem>();
            foreach (var editableItem in editableItems)
            {
                out_obj.Add(new CategorizationItem
                    {
                        BaseColour = editableItem.BaseColour,
                        Title = editableItem.Title,
                        HasCustomTitle = editableItem.HasCustomTitle,
                        From = editableItem.From,
                        To = editableItem.To,
                        FromPercent = editableItem.FromPercent,
                        ToPercent = editableItem.ToPercent,
                        Mode = editableItem.Mode,
                        CustomColour = editableItem.CustomColour,
                        CustomColourSource = editableItem.SelectedTab
                    });
            }
            return out_obj;
        }

        /// <summary>
        /// Determines whether the specified value falls within the absolute value range of the item.
        /// </summary>
        /// <param name="bucket">The multi-slider item representing the range.</param>
        /// <param name="value">The value to check.</param>
        /// <returns><c>true</c> if the value is within the range; otherwise, <c>false</c>.</returns>
        public static bool IsInAbsoluteBucket(this IMultiSliderItem bucket, double value)
        {
            // NaN never falls in a range. Both ends are inclusive, so a value that sits on the
            // shared edge of two touching ranges matches both.
            if (double.IsNaN(value))
            {
                return false; // Filtered out
            }
            return value >= bucket.From && value <= bucket.To;
        }
        /// <summary>
        /// Determines whether the specified value falls within the relative value range of the item.
        /// </summary>
        /// <param name="bucket">The multi-slider item representing the range.</param>
        /// <param name="value">The value to check.</param>
        /// <returns><c>true</c> if the value is within the range; otherwise, <c>false</c>.</returns>
        public static bool IsInRelativeBucket(this IMultiSliderItem bucket, double value)
        {
            if (double.IsNaN(value))
            {
                return false; // Filtered out
            }
            // Compares against the fractions, so the value has to be given on the same 0 to 1
            // scale, not as a percentage.
            return value >= bucket.FromPercent && value <= bucket.ToPercent;
        }
    }

}
