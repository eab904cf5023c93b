/*
 * Body model bound from a GraphQL POST, holding the query text, operation name and JSON variables.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules
{
    using Newtonsoft.Json.Linq;
    
    public class GraphQLQuery
    {
        public string OperationName { get; set; }

        public string NamedQuery { get; set; }

        public string Query { get; set; }

        public JObject Variables { get; set; }
    }
}
