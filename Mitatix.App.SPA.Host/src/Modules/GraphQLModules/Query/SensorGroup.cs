/*
 * Model of a named, ordered group of sensor ids, built by SensorGroupsResolver.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using System.Collections.Generic;

    public class SensorGroup
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public IEnumerable<int> SensorIds { get; set; }

        public int Order { get; set; }
    }
}
