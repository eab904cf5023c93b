/*
 * Maps Mask onto the GraphQL "mask" type, linking its image and quality-assurance parts to
 * ImageType and QualityAssuranceType.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using GraphQL.Types;

    public class MaskType : ObjectGraphType<Mask>
    {
        public MaskType()
        {
            this.Name = "mask";
            this.Description = "The mask object.";

            // The explicit type argument binds the nested object to its own graph type instead of
            // letting it be inferred from the property.
            this.Field(x => x.Image, type: typeof(ImageType))
                .Name("image")
                .Description("Image of mask, only available when qaqc is complete or not required.");

            this.Field(x => x.QualityAssurance, type: typeof(QualityAssuranceType))
                .Name("qualityAssurance")
                .Description("The status of the quality assurance.");
        }
    }
}
