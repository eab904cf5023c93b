/*
 * Maps Sensor onto the GraphQL "sensor" type, exposing every property. Image lists, masks and the
 * box mask template go to their own graph types, and every field except name is declared nullable.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using GraphQL.Types;

    public class SensorType : ObjectGraphType<Sensor>
    {
        public SensorType()
        {
            this.Name = "sensor";
            this.Description = "Sensor data for the box.";

            // This is the only field with no nullable flag, so it is inferred as non-null and
            // every Sensor returned must carry a name.
            this.Field(x => x.Name)
                .Name("name")
                .Description("The name of the sensor.");

            this.Field(x => x.CoreImages, nullable: true, type: typeof(ListGraphType<ImageType>))
                .Name("coreImages")
                .Description("The images of the extracted box.");

            this.Field(x => x.BoxImages, nullable: true, type: typeof(ListGraphType<ImageType>))
                .Name("boxImages")
                .Description("The images of the unextracted box, the full tray image.");

            this.Field(x => x.CoreMask, nullable: true, type: typeof(MaskType))
                .Name("coreMask")
                .Description("The mask of the cores inside of the extracted box image.");

            this.Field(x => x.BoxMask, nullable: true, type: typeof(MaskType))
                .Name("boxMask")
                .Description("The mask of the box inside of the tray.");

            // Order and Id are plain int in the model, and the explicit IntGraphType keeps them
            // typed as Int. A Sensor built without them reports 0.
            this.Field(x => x.Order, nullable: true, type: typeof(IntGraphType))
                .Name("order")
                .Description("The order in which the sensors should be presented");

            this.Field(x => x.Id, nullable: true, type: typeof(IntGraphType))
                .Name("id")
                .Description("The id of the sensor");

            this.Field(x => x.BoxMaskTemplate, nullable: true, type: typeof(BoxMaskTemplateType))
                .Name("boxMaskTemplate")
                .Description("template for the box mask");
        }
    }
}
