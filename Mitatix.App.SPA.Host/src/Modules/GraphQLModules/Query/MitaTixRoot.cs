/*
 * Root source object for the query type, holding a box and commands.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using System.Collections.Generic;

    public class MitaTixRoot
    {
        public Box Box { get; set; }

        public IEnumerable<Command> Commands { get; set; }
    }
}
