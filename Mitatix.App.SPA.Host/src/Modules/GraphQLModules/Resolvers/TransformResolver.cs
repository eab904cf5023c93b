/*
 * Computes the transform field of a box by looking up the box's stored state and turning its
 * rotation into a Transform.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Resolvers
{
    using System.Threading.Tasks;
    using Mitatix.App.Common.Services.WebApp;
    using Query;

    public class TransformResolver : IResolver<GraphQL.ResolveFieldContext<Box>, Task<Query.Transform>>
    {
        private readonly IBoxResolver _boxResolver;

        public TransformResolver(IBoxResolver boxResolver)
        {
            _boxResolver = boxResolver;
        }

        public async Task<Query.Transform> Resolve(GraphQL.ResolveFieldContext<Box> context)
        {
            // The parent Box is the field source, so its Id keys the lookup.
            Box box = context.Source;

            var boxState = _boxResolver.GetBoxState(box.Id);
            // With no state for the box, this returns a fixed angle of -90.0 instead of null.
            // Otherwise the angle is copied from the state.
            if (boxState == null)
            {
                return new Query.Transform()
                {
                    Rotation = new Rotation()
                    {
                        Angle = -90.0d,
                    },
                };
            }

            return new Query.Transform()
            {
                Rotation = new Rotation()
                {
                    Angle = boxState.Rotation,
                },
            };
        }
    }
}
