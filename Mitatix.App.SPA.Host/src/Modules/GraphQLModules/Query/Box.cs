/*
 * Plain model for one box in the GraphQL query schema. BoxType exposes it, and resolvers fill in
 * its sensors, lock, transform and permissions separately.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using System.Collections.Generic;

    public class Box
    {
        public string Id { get; set; }

        public string BoreholeId { get; set; }

        public string ProjectId { get; set; }

        public IEnumerable<Sensor> Sensors { get; set; }

        public Lock Lock { get; set; }

        public Transform Transform { get; set; }

        public ProjectPermissions ProjectPermissions { get; set; }
    }
}
