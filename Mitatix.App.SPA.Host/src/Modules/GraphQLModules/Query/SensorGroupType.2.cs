/*
 * Exposes a sensor group with its id, display name, member sensor ids and display order. id and
 * name have no explicit type, so they are inferred as non-null strings, while sensorIds is a list
 * of ints and order is an int.
 */
using GraphQL.Types;
using System.Collections.Generic;

namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    public class SensorGroupType : ObjectGraphType<SensorGroup>
    {
        public SensorGroupType()
        {
            Name = "sensorGroup"; Description = "A group of sensors for Core masking.";

            Field<string>(x => x.Id).Name("id").Description("The unique id of the sensor group.");
            Field<string>(x => x.Name).Name("name").Description("The display name of the sensor group.");
            Field<IEnumerable<int>>(x => x.SensorIds, type: typeof(ListGraphType<IntGraphType>)).Name("sensorIds").Description("The sensor ids belonging to this group.");
            Field<int>(x => x.Order, type: typeof(IntGraphType)).Name("order").Description("The display order of the sensor group.");
        }
    }
}
