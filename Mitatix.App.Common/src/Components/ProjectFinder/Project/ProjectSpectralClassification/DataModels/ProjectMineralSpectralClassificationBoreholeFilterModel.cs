/*
 * Filters borehole view models by name, sensor, QA/QC state and classification group. Filter
 * builds the resulting ObservableCollection on a thread-pool task. IsInFilter first checks the
 * name, then the mapping criteria.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels
{
    public class ProjectMineralSpectralClassificationBoreholeFilterModel
    {
        public string Name { get; set; }

        public Sensor? Sensor { get; set; }

        public BoreholeQAQCStates? State { get; set; }

        public ClassificationGroup ClassificationGroup { get; set; }

        internal static async Task<ObservableCollection<ProjectMineralSpectralClassificationBoreholeItemViewModel>> Filter(
            ProjectMineralSpectralClassificationBoreholeFilterModel filter,
            List<ProjectMineralSpectralClassificationBoreholeItemViewModel> allBoreholes)
        {
            // A null filter returns a collection with every borehole in its original order.
            var boreholes = await Task.Run(() => filter == null
                ? new ObservableCollection<ProjectMineralSpectralClassificationBoreholeItemViewModel>(allBoreholes)
                : new ObservableCollection<ProjectMineralSpectralClassificationBoreholeItemViewModel>(
                    allBoreholes.Where(x => x.IsInFilter(filter)))
            );
            return boreholes;
        }
    }

    internal static class ProjectMineralSpectralClassificationBoreholeFilterModelExtension
    {
        internal static bool IsInFilter(this ProjectMineralSpectralClassificationBoreholeItemViewModel borehole,
            ProjectMineralSpectralClassificationBoreholeFilterModel filter)
        {
            var include = true;
            if (filter != null)
            {
                // An empty or null name is not a criterion. Otherwise the borehole name must start
                // with it, ignoring case: "BH" matches "bh-12".
                if (include && !string.IsNullOrEmpty(filter.Name))
                    include = borehole.Name.StartsWith(filter.Name, System.StringComparison.OrdinalIgnoreCase);
                if (include)
                    include = borehole.AdvancedFilterItems(filter);
            }
            return include;
        }

        /// <summary>
        /// A borehole passes if at least one of its mappings meets every criterion that is set.
        /// Example: with Sensor A and State Edited, a mapping for A that is unedited fails, while
        /// an edited mapping for A passes, so the borehole is included.
        /// </summary>
        private static bool AdvancedFilterItems(this ProjectMineralSpectralClassificationBoreholeItemViewModel borehole,
            ProjectMineralSpectralClassificationBoreholeFilterModel filter)
        {
            var classificationMappings = borehole.SpectralClassificationState.ClassificationMappings?.Object;

            if (classificationMappings != null)
            {
                foreach (var mapping in classificationMappings)
                {
                    var include = true;
                    if (filter.Sensor.HasValue && filter.Sensor != mapping.SensorId)
                        include = false;
                    if (include && filter.ClassificationGroup != null &&
                        filter.ClassificationGroup != mapping.ClassificationGroup)
                        include = false;
                    if (include && filter.State.HasValue &&
                        filter.State != (mapping.ClassificationEdited ? BoreholeQAQCStates.Edited : BoreholeQAQCStates.Unedited))
                        include = false;
                    if (include)
                        return true;
                }

                // A mappings list that exists but is empty matches nothing, so the borehole is
                // excluded.
                return false;
            }

            // Mappings not loaded yet do not exclude the borehole; only the name criterion
            // applies.
            return true;
        }
    }
}
