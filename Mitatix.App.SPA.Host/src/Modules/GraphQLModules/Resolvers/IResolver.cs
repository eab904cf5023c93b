/*
 * Generic single-method resolver; the bootstrapper keys its GraphQL field resolvers by these
 * context and result types.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Resolvers
{
    public interface IResolver<in T, out TResult>
    {
        TResult Resolve(T context);
    }
}
