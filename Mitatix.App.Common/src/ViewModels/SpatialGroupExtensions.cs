/*
 * Compares and converts the user-defined spatial groups shown on screen against stored group DTOs,
 * ignoring base groups in both methods. AreUpdated reports whether anything differs, and
 * GetUpdated rebuilds the DTO list in display order.
 */
using System.Collections.ObjectModel;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.SpatialGroups;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.ViewModels
{
    public static class SpatialGroupExtensions
    {
        public static bool AreUpdated(this ObservableCollection<SpatialGroupDisplayModel> displayGroups,
            List<SpatialGroupDto> originalGroups)
        {
            var filteredDisplayGroups = displayGroups?.Where(g => !g.IsBaseGroup).ToList();

            // With no stored groups, any non-base display group counts as a change.
            if (originalGroups == null)
            {
                return filteredDisplayGroups != null && filteredDisplayGroups.Count > 0;
            }
            if (filteredDisplayGroups == null || filteredDisplayGroups.Count != originalGroups.Count)
            {
                return true;
            }

            foreach (var displayGroup in filteredDisplayGroups)
            {
                // Groups are paired by name; if names repeat, the first stored group with that
                // name is used.
                var originalGroup = originalGroups.FirstOrDefault(g => g.Name == displayGroup.Name);

                if (originalGroup == null)
                {
                    return true;
                }


                // Set comparison ignores sensor order and duplicates, and group order is not
                // compared at all.
                var originalSensorsHashSet = new HashSet<Sensor>(originalGroup.Sensors);
                var displaySensorsHashSet = new HashSet<Sensor>(displayGroup.SpatialItems.Select(i => i.Sensor));

                if (!originalSensorsHashSet.SetEquals(displaySensorsHashSet))
                {
                    return true;
                }
            }


            return false;
        }

        public static bool GetUpdated(this ObservableCollection<SpatialGroupDisplayModel> displayGroups,
            List<SpatialGroupDto> originalGroups, out List<SpatialGroupDto> updatedGroups)
        {
            var effectiveDisplayGroups = displayGroups?.Where(g => !g.IsBaseGroup).ToList() ?? 
                                         new List<SpatialGroupDisplayModel>();

            // Order is numbered from 1 by position, so the first display group gets Order 1.
            updatedGroups = effectiveDisplayGroups.Select((g, index) =>
                new SpatialGroupDto
                {
                    Name = g.Name,
                    Sensors = g.SpatialItems.Select(i => i.Sensor).ToList(),
                    Order = index + 1,
                }).ToList();

            // Returns false when there are no non-base groups, including when displayGroups is
            // null.
            return updatedGroups.Count > 0;
        }
    }
}
