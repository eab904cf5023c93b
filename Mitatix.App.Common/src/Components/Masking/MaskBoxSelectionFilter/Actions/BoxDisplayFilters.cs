/*
 * Keeps one shared list of box display filters, created on first use. It yields, in list order,
 * the filters whose IsAvailable accepts the given editing state and permission set.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Actions
{
    public static class BoxDisplayFilters
    {
        private static List<BoxDisplayFilter> _allFilters;

        public static IEnumerable<BoxDisplayFilter> AvailableFilters(NavigationState.EditingState editingState, ProjectPermissionSet permissionSet)
        {
            foreach (var filter in GetAllFilters())
            {
                if (filter.IsAvailable(editingState, permissionSet))
                {
                    yield return filter;
                }
            }
        }

        private static List<BoxDisplayFilter> GetAllFilters()
        {
            // The list is built once and then reused, so the same filter instances, along with any
            // ids their Init stores, are shared by every caller.
            return _allFilters = _allFilters ?? new List<BoxDisplayFilter>
            {
                new NonQAQCBoxDisplayFilter(),
                new AllBoxDisplayFilter(),   
                new ReadyToQaqcCoreDisplayFilter(),
                new ReadyToEditCoreDisplayFilter()
            };
        }
    }
}
