/*
 * Builds the two actions that the filter view model dispatches: one asks for the available filters
 * to be loaded, and the other asks for the selected filter to change.
 */
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Actions;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter
{
    public static class ActionCreator
    {
        public static Message ChangeSelectedFilterMessage(BoxDisplayFilter selectedBoxDisplayFilter)
        {
            return new ChangeSelectedFilterAction(selectedBoxDisplayFilter);
        }

        public static Message LoadFilters()
        {
            return new LoadFiltersAction();
        }
    }
}
