/*
 * Maps Image onto the GraphQL "image" type, exposing all four of its properties.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using GraphQL.Types;

    public class ImageType : ObjectGraphType<Image>
    {
        public ImageType()
        {
            this.Name = "image";
            this.Description = "Png image object";

            // No nullable flag is passed, so these fields are inferred as non-null, and whatever
            // builds each Image must set Source and Name.
            this.Field(x => x.Source)
                .Name("source")
                .Description("The source or relative URL of the image.");

            this.Field(x => x.Name)
                .Name("name")
                .Description("The name of the image.");

            this.Field(x => x.Order)
                .Name("order")
                .Description("The initial order in which the images should appear.");

            this.Field(x => x.Id)
                .Name("id")
                .Description("The product id of the image.");
        }
    }
}
