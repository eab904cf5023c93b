/*
 * Exposes a Command's Name and Description as GraphQL fields; the derived Path is not part of the
 * schema.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using GraphQL.Types;

    public class CommandType : ObjectGraphType<Command>
    {
        public CommandType()
        {
            this.Name = "command";

            this.Field(x => x.Name);

            this.Field(x => x.Description);
        }
    }
}
