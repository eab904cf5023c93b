/*
 * Carries the newly confirmed filter. The reducer stores it and stamps SelectedFilterChangedDate,
 * which the view model watches to refresh its SelectedFilter binding.
 */
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Messages
{
    public class ChangedSelectedFilterMessage : Message
    {
        public const string Type = "ChangedSelectedFilterMessage";

        public ChangedSelectedFilterMessage(BoxDisplayFilter selectedFilter) : base(Type)
        {
            SelectedFilter = selectedFilter;
        }

        public BoxDisplayFilter SelectedFilter { get; }
    }
}
