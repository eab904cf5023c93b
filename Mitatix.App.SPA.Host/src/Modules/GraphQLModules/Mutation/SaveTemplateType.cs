/*
 * Declares the input shape of the saveTemplate mutation's boxMask argument and the shape the
 * mutation returns. SaveTemplateType maps onto BoxMaskTemplate and nests PointInputType for its
 * required origin. SaveTemplateOutputType reports success, exception, status and status text.
 * PointInputType repeats the query-side PointType for the same Point class, because a GraphQL
 * object type cannot be used as an input.
 */
using GraphQL.Types;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Common;

namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Mutation
{
    public class SaveTemplateType : InputObjectGraphType<Common.BoxMaskTemplate>
    {
        public SaveTemplateType()
        {
            Name = "saveTemplate";  Description = "Saves a template of the box to be used in other boxes of the project.";

            // add in origin
            Field<Common.Point>(x => x.Origin, nullable: false, type: typeof(NonNullGraphType<PointInputType>))
                .Name("origin")
                .Description("The box's origin point, i.e. top left corner");

            // Unlike origin, width and height are plain FloatGraphType fields, so a client may
            // leave them out, and the double properties then keep their default of 0.
            Field<double>(x => x.Width, type: typeof(FloatGraphType))
                .Name("width")
                .Description("The width of the mask.");

            Field<double>(x => x.Height, type: typeof(FloatGraphType))
                .Name("height")
                .Description("The height of the mask.");
        }
    }

    public class PointInputType : InputObjectGraphType<Common.Point>
    {
        public PointInputType()
        {
            Name = "pointInput"; Description = "A point in a Cartesian coordinate system.";

            Field<double>(x => x.X, type: typeof(FloatGraphType))
                .Name("x")
                .Description("The X co-ordinate.");

            Field<double>(x => x.Y, type: typeof(FloatGraphType))
                .Name("y")
                .Description("The Y co-ordinate.");
        }
    }

    /// <summary>
    /// This type has its own schema name because names must be unique, even though its fields are
    /// the same as the other mutation outputs.
    /// </summary>
    public class SaveTemplateOutputType : ObjectGraphType<SaveTemplateOutput>
    {
        public SaveTemplateOutputType()
        {
            Name = "saveTemplateOutput";
            Description = "The output of the save template mutation.";

            Field<bool>(x => x.Success, type: typeof(BooleanGraphType))
                .Name("success")
                .Description("Did the override succeed?");

            Field<string>(x => x.Exception, nullable: true, type: typeof(StringGraphType))
                .Name("exception")
                .Description("If unsuccessful, this was the exception");

            Field<int>(x => x.Status, nullable: true, type: typeof(IntGraphType))
                .Name("status")
                .Description("The return status from, the server");

            Field<string>(x => x.StatusText, nullable: true, type: typeof(StringGraphType))
                .Name("statusText")
                .Description("The status text");
        }
    }
}
