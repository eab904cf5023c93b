/*
 * Exposes a Point to queries as the output type point. PointInputType describes the same class for
 * arguments, because GraphQL object types cannot be used as inputs.
 */
using GraphQL.Types;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Common;

namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    public class PointType : ObjectGraphType<Common.Point>
    {
        public PointType()
        {
            Name = "point"; Description = "A point in a Cartesian coordinate system.";

            Field<double>(x => x.X, type: typeof(FloatGraphType))
                .Name("x")
                .Description("The X co-ordinate.");

            Field<double>(x => x.Y, type: typeof(FloatGraphType))
                .Name("y")
                .Description("The Y co-ordinate.");
        }
    }
}
