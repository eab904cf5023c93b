/*
 * Exposes a Command as the GraphQL command type. name is inferred from string without the nullable
 * flag, so it is non-null, while description and path pass nullable true and may be null.
 */
using GraphQL.Types;

namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    public class CommandType : ObjectGraphType<Command>
    {
        public CommandType()
        {
            Name = "command";
            Description = "A command to POST to the server in the format http://servername/{command.path}.";
            Field<string>(x => x.Name).Name("name").Description("The name of the command");
            Field<string>(x => x.Description,true).Name("description").Description("The description of the command");
            Field<string>(x => x.Path,true).Name("path").Description("The path to POST to invoke the command");
        }
    }
}
