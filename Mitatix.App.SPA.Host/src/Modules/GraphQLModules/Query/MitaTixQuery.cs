/*
 * Defines the root GraphQL query with three entry fields: box, sensorGroups and commands. Each
 * field hands its work to an injected resolver after wrapping the raw context as
 * ResolveFieldContext<MitaTixRoot>, so every resolver reads its arguments from the same typed
 * context.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using GraphQL;
    using GraphQL.Types;
    using Resolvers;

    public class MitaTixQuery : ObjectGraphType<MitaTixRoot>
    {
        public MitaTixQuery(
            IResolver<ResolveFieldContext<MitaTixRoot>, Task<Box>> boxResolver,
            IResolver<ResolveFieldContext<MitaTixRoot>, Task<IEnumerable<Command>>> commandResolver,
            IResolver<ResolveFieldContext<MitaTixRoot>, Task<System.Collections.Generic.IReadOnlyList<SensorGroup>>> sensorGroupsResolver)
        {
            // The id argument is declared non-null, so a query without it is rejected by
            // validation before the box resolver runs.
            this.Field<BoxType, Box>("box")
                    .Description("The box.")
                    .Arguments(new QueryArguments(new QueryArgument<NonNullGraphType<StringGraphType>> { Name = "id" }))
                    .ResolveAsync(context => boxResolver.Resolve(new ResolveFieldContext<MitaTixRoot>(context)));

            // Requires a boxId argument. SensorGroupsResolver reads it from context.Arguments and
            // returns an empty list when the box is unknown.
            this.Field<ListGraphType<SensorGroupType>, IReadOnlyList<SensorGroup>>("sensorGroups")
                    .Description("Sensor groups for Core masking.")
                    .Arguments(new QueryArguments(new QueryArgument<NonNullGraphType<StringGraphType>> { Name = "boxId" }))
                    .ResolveAsync(context => sensorGroupsResolver.Resolve(new ResolveFieldContext<MitaTixRoot>(context)));

            this.Field(x => x.Commands, nullable: true, type: typeof(ListGraphType<CommandType>))
                .Name("commands")
                .Description("List of available commands.")
                .ResolveAsync(context => commandResolver.Resolve(new ResolveFieldContext<MitaTixRoot>(context)));
        }
    }
}
