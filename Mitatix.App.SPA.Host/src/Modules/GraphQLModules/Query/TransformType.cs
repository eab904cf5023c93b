/*
 * Maps Transform onto the GraphQL "transform" type. Its single rotation field is bound to
 * RotationType, and TransformResolver supplies the value.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using GraphQL.Types;

    public class TransformType : ObjectGraphType<Transform>
    {
        public TransformType()
        {
            this.Name = "transform";
            this.Description = "The transform for the box.";

            this.Field(x => x.Rotation, type: typeof(RotationType))
                .Name("rotation")
                .Description("The rotation transform that has to be applied to the box's images.");
        }
    }
}
