/*
 * Maps SensorGroup onto the GraphQL "sensorGroup" type, exposing all four of its properties.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using GraphQL.Types;

    public class SensorGroupType : ObjectGraphType<SensorGroup>
    {
        public SensorGroupType()
        {
            this.Name = "sensorGroup";
            this.Description = "A group of sensors composed only of core sensors. Used to partition core sensors across grids.";

            // Id, Name and Order are inferred as non-null. This is why SensorGroupsResolver always
            // fills in an id and replaces a null name with an empty string.
            this.Field(x => x.Id)
                .Name("id")
                .Description("Stable identifier for the group.");

            this.Field(x => x.Name)
                .Name("name")
                .Description("Display name for the group.");

            this.Field(x => x.SensorIds, type: typeof(ListGraphType<IntGraphType>))
                .Name("sensorIds")
                .Description("Sensor ids belonging to this group.");

            this.Field(x => x.Order)
                .Name("order")
                .Description("Suggested display order.");
        }
    }
}
