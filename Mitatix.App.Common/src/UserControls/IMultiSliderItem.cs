/*
 * One range on a multi-value slider, held both as From/To values and as percents. Colour changes
 * are raised through OnColourChanged, which carries an IHaveColour. The item also holds a title, a
 * categorization mode and a colour source tab.
 */
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Report.Settings;
using System;

namespace Mitatix.App.Common.UserControls
{
    public interface IMultiSliderItem
    {
        double From { get; set; }
        double To { get; set; }
        double FromPercent { get; set; }
        double ToPercent { get; set; }
        string PercentText { get; }
        IHaveColour Colour { get; }
        event EventHandler<IHaveColour> OnColourChanged;
        string Title { get; set; }
        bool HasCustomTitle { get; }
        CategorizationMode Mode { get; set; }
        CustomColourSource SelectedTab { get; set; }
    }
}
