/*
 * Exposes a Mask with its image and its quality assurance status, each resolved through its own
 * object type. No Name is set here, so the schema name comes from the library's default for the
 * class.
 */
using GraphQL.Types;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Common;

namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    public class MaskType : ObjectGraphType<Mask>   
    {
        public MaskType()
        {
            // Add image
            Field<Query.Image>(x => x.Image, nullable: false, type: typeof(Query.ImageType))
                .Name("image")
                .Description("The image mask.");

            // Add quality assurance
            Field<Query.QualityAssurance>(x => x.QualityAssurance, nullable: false, type: typeof(QualityAssuranceType))
                .Name("qualityAssurance")
                .Description("The quality status of the mask.");

        }
    }
}
