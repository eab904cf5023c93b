/*
 * GraphQL schema that pulls six field resolvers from the dependency resolver and builds the root
 * query and mutation types from them. Three resolvers take a MitaTixRoot context and return a box,
 * commands and sensor groups. The other three take a MitaTixMutationRoot context and return
 * override, template-save and log-event outputs. The same dependency resolver is also passed to
 * the base Schema.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Mutations = Mitatix.App.SPA.Host.Modules.GraphQLModules.Mutation;
    using Queries = Mitatix.App.SPA.Host.Modules.GraphQLModules.Query;
    using GraphQL;
    using GraphQL.Types;

    public class MitaTixSchema : Schema
    {
        #region Constructors

        public MitaTixSchema(Resolvers.DependencyResolver resolver)
            : base(resolver)
        {
            // Each lookup is keyed by the exact generic IResolver type, so a registration must
            // match these context and result types precisely.
            var boxResolver = resolver.Resolve<Resolvers.IResolver<ResolveFieldContext<Queries.MitaTixRoot>, Task<Queries.Box>>>();
            var commandsResolver = resolver.Resolve<Resolvers.IResolver<ResolveFieldContext<Queries.MitaTixRoot>, Task<IEnumerable<Queries.Command>>>>();
            var sensorGroupsResolver = resolver.Resolve<Resolvers.IResolver<ResolveFieldContext<Queries.MitaTixRoot>, Task<IReadOnlyList<Queries.SensorGroup>>>>();
            var resultOverrideResolver = resolver.Resolve<Resolvers.IResolver<ResolveFieldContext<Mutations.MitaTixMutationRoot>, Task<Mutations.OverrideOutput>>>();
            var saveTemplateResolver = resolver.Resolve<Resolvers.IResolver<ResolveFieldContext<Mutations.MitaTixMutationRoot>, Task<Mutations.SaveTemplateOutput>>>();
            var logEventResolver = resolver.Resolve<Resolvers.IResolver<ResolveFieldContext<Mutations.MitaTixMutationRoot>, Task<Mutations.LogEventOutput>>>();
            
            this.Query = new Queries.MitaTixQuery(boxResolver, commandsResolver, sensorGroupsResolver);
            this.Mutation = new Mutations.MitaTixMutation(resultOverrideResolver, saveTemplateResolver, logEventResolver);
        }

        #endregion
    }
}
