/*
 * Maps the Rotation model, declared alongside Transform, onto the GraphQL "rotation" type; its
 * double Angle is exposed as a Float.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using GraphQL.Types;

    public class RotationType : ObjectGraphType<Rotation>
    {
        public RotationType()
        {
            this.Name = "rotation";
            this.Description = "The rotation transform that has to be applied to the box's images.";

            this.Field(x => x.Angle, type: typeof(FloatGraphType))
                .Name("angle")
                .Description("The rotation angle in degrees that should be applied to the box's images.");
        }
    }
}
