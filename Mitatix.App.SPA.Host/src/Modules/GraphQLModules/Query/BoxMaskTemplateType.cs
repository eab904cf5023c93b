/*
 * Exposes a saved BoxMaskTemplate to queries as boxMaskTemplate, with origin resolved through
 * PointType and width and height as floats. It is the output counterpart of SaveTemplateType,
 * which needs a separate input type for the same class.
 */
using GraphQL.Types;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Common;

namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    public class BoxMaskTemplateType : ObjectGraphType<BoxMaskTemplate>
    {
        public BoxMaskTemplateType()
        {
            Name = "boxMaskTemplate"; Description = "A template of the box that can be used to easy start masking.";

            // add in origin
            Field<Common.Point>(x => x.Origin, nullable: false, type: typeof(PointType))
                .Name("origin")
                .Description("The box's origin point, i.e. top left corner");

            Field<double>(x => x.Width, type: typeof(FloatGraphType))
                .Name("width")
                .Description("The width of the mask.");

            Field<double>(x => x.Height, type: typeof(FloatGraphType))
                .Name("height")
                .Description("The height of the mask.");
        }
    }
}
