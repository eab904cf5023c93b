/*
 * Builds the sensor groups for a box. It finds the box's project and borehole, collects the valid
 * sensor ids from the box's core mask product hierarchy, and then loads the stored spatial groups
 * for that project and borehole. Stored groups are filtered and deduplicated, and a base group of
 * leftover ids is placed in front of them. If the store fails or returns null, two fixed fallback
 * groups are built instead, and any other failure yields an empty list.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Resolvers
{
    using System.Linq;
    using System.Threading.Tasks;
    using Mitatix.App.Common.Services.WebApp;
    using IXTADOR.Shared.Services;
    using IXTADOR.Shared.Services.ImageMaskProduct;
    using IXTADOR.Shared.Services.SpatialGroups;
    using Query;

    public class SensorGroupsResolver : IResolver<GraphQL.ResolveFieldContext<MitaTixRoot>, Task<System.Collections.Generic.IReadOnlyList<SensorGroup>>>
    {
        private readonly ISpatialGroupStore _sensorGroupStore;
        private readonly IBoxResolver _boxResolver;
        private readonly IImageMaskProductHierarchyReadModel _imageMaskProductHierarchyReadModel;

        public SensorGroupsResolver(
            ISpatialGroupStore sensorGroupStore,
            IBoxResolver boxResolver,
            IImageMaskProductHierarchyReadModel imageMaskProductHierarchyReadModel)
        {
            _sensorGroupStore = sensorGroupStore;
            _boxResolver = boxResolver;
            _imageMaskProductHierarchyReadModel = imageMaskProductHierarchyReadModel;
        }

        /// <summary>
        /// This never throws. A bad boxId argument, an unknown box or any failure outside the store
        /// call ends in an empty list.
        /// </summary>
        public async Task<System.Collections.Generic.IReadOnlyList<SensorGroup>> Resolve(
            GraphQL.ResolveFieldContext<MitaTixRoot> context)
        {
            try
            {
                var boxId = (string)context.Arguments["boxId"].Value;
                var boxState = _boxResolver.GetBoxState(boxId);
                if (boxState == null)
                {
                    return System.Array.Empty<SensorGroup>();
                }

                var boreholeId = boxState.BoreholeId;
                var projectId = boxState.ProjectId;

                // Computed before the store call because both the stored and the fallback groups
                // are filtered by this set. An empty set leaves every group empty.
                var validSensorIds = await GetValidSensorIdsAsync(boxId);

                System.Collections.Generic.List<SpatialGroupDto> storedGroups = null;
                // A failure here, including cancellation through the request token, is swallowed
                // so the fallback groups are used instead.
                try
                {
                    storedGroups = await _sensorGroupStore.GetGroupsAsync(projectId, boreholeId, context.CancellationToken);
                }
                catch (System.Exception)
                {
                    // Fall through to the fallback groups.
                }

                if (storedGroups == null)
                {
                    return BuildFallbackGroups(validSensorIds);
                }

                return GenerateSensorGroups(storedGroups, validSensorIds);
            }
            catch (System.Exception)
            {
                return System.Array.Empty<SensorGroup>();
            }
        }

        private async Task<System.Collections.Generic.HashSet<int>> GetValidSensorIdsAsync(string boxId)
        {
            try
            {
                // Each sensor name that TryParseSensor accepts adds its numeric value, rejected
                // names are skipped, and repeats collapse in the set. A null hierarchy or sensor
                // list throws and ends in the empty set below.
                var hierarchy = await _imageMaskProductHierarchyReadModel.GetCoreMaskProductHierarchy(boxId);
                var set = new System.Collections.Generic.HashSet<int>();
                foreach (var sensor in hierarchy.Data.Sensors)
                {
                    if (sensor.Name.TryParseSensor(out var sensorValue))
                    {
                        set.Add((int)sensorValue);
                    }
                }

                return set;
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.HashSet<int>();
            }
        }

        /// <summary>
        /// Splits the valid ids by membership in a fixed id set. Ids outside the set go to "All
        /// Sensors" (Order 0) and ids inside it go to "Photo" (Order 1), each sorted ascending.
        /// Both groups are always returned, even when empty. Example: valid {16, 3, 10, 1} gives
        /// [1, 3] and [10, 16].
        /// </summary>
        private static System.Collections.Generic.IReadOnlyList<SensorGroup> BuildFallbackGroups(
            System.Collections.Generic.HashSet<int> validSensorIds)
        {
            var photoIds = new System.Collections.Generic.HashSet<int>
            {
                10,
                15,
                16,
            };

            return new System.Collections.Generic.List<SensorGroup>
            {
                new SensorGroup
                {
                    Id = "fallback-group-all-sensors",
                    Name = "All Sensors",
                    SensorIds = validSensorIds.Where(id => !photoIds.Contains(id)).OrderBy(id => id).ToList(),
                    Order = 0,
                },
                new SensorGroup
                {
                    Id = "fallback-group-photo",
                    Name = "Photo",
                    SensorIds = validSensorIds.Where(id => photoIds.Contains(id)).OrderBy(id => id).ToList(),
                    Order = 1,
                },
            };
        }

        /// <summary>
        /// Sorts stored groups by Order, keeping input order for ties. Each group then keeps only
        /// valid, not-yet-used ids in their source order, so a sensor listed in several groups
        /// stays in the lowest-ordered one. Empty groups are still returned. Example: with valid
        /// {1, 2, 3, 4}, group A (Order 2, [2, 3]) and group B (Order 1, [3, 5, 3]) give B [3] and
        /// A [2].
        /// </summary>
        private static System.Collections.Generic.IReadOnlyList<SensorGroup> GenerateSensorGroups(
            System.Collections.Generic.IReadOnlyList<SpatialGroupDto> groups,
            System.Collections.Generic.HashSet<int> validSensorIds)
        {
            var orderedGroups = groups.OrderBy(g => g.Order).ToList();
            var seenSensorIds = new System.Collections.Generic.HashSet<int>();
            var result = new System.Collections.Generic.List<SensorGroup>();

            for (var i = 0; i < orderedGroups.Count; i++)
            {
                var group = orderedGroups[i];
                // A missing _id becomes "group-" plus the group's position after sorting, so this
                // id depends on the stored Order values.
                var id = !string.IsNullOrEmpty(group._id) ? group._id : $"group-{i}";

                var sensorIdsForGroup = new System.Collections.Generic.List<int>();
                var alreadyAddedInGroup = new System.Collections.Generic.HashSet<int>();

                // A null sensor list is treated as empty, yielding a group with no ids.
                foreach (var sensor in group.Sensors ?? System.Array.Empty<IXTADOR.Shared.Services.Sensor>())
                {
                    var sensorId = (int)sensor;
                    if (!validSensorIds.Contains(sensorId))
                    {
                        continue;
                    }

                    // Within-group dedup (also covers duplicate entries in the source group).
                    if (!alreadyAddedInGroup.Add(sensorId))
                    {
                        continue;
                    }

                    // Across-group dedup: a sensor may appear in only one group.
                    if (!seenSensorIds.Add(sensorId))
                    {
                        continue;
                    }

                    sensorIdsForGroup.Add(sensorId);
                }

                result.Add(new SensorGroup
                {
                    Id = id,
                    Name = group.Name ?? string.Empty,
                    SensorIds = sensorIdsForGroup,
                    Order = group.Order,
                });
            }

            // Auto-generated base group for any sensor not already assigned to a stored group.
            var baseGroupSensorIds = validSensorIds
                .Where(id => !seenSensorIds.Contains(id))
                .OrderBy(id => id)
                .ToList();

            // Continuing the example, the base group holds [1, 4], sorted ascending unlike the
            // stored groups. It is built even when empty.
            var baseGroup = new SensorGroup
            {
                Id = "base-group",
                Name = "Base Spatial Groups",
                SensorIds = baseGroupSensorIds,
                Order = 0,
            };

            // The base group is always first, followed by the stored groups in sorted order,
            // giving [base, B, A] in the example. Its Order of 0 can equal a stored group's Order.
            var finalResult = new System.Collections.Generic.List<SensorGroup> { baseGroup };
            finalResult.AddRange(result);
            return finalResult;
        }
    }
}
