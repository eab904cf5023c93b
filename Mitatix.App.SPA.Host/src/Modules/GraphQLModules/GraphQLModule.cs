/*
 * Nancy module that serves GraphQL over HTTP. A POST to /GraphQL/ binds the body to a query and
 * runs it against the injected schema through the injected executer. Both routes run as async
 * handlers wrapped by ModuleExtensions.Handle. A result with any errors is thrown as a
 * GraphQLException rather than returned.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using GraphQL;
    using GraphQL.NewtonsoftJson;
    using GraphQL.Types;
    using Nancy;
    using Nancy.ModelBinding;

    public class GraphQLModule : NancyModule
    {
        private readonly ISchema _schema;
        private readonly IDocumentExecuter _executer;

        #region Constructors

        public GraphQLModule(ISchema schema, IDocumentExecuter executer)
        {
            this._schema = schema;
            this._executer = executer;

            // Method groups are captured as typed delegates so the route lambdas can hand them to
            // ModuleExtensions.Handle.
            Func<dynamic, CancellationToken, Task<dynamic>> graphQL = this.GraphQL;
            Func<dynamic, CancellationToken, Task<dynamic>> graphiQL = this.GraphiQL;

            Post["/GraphQL/", true] = async (x, ct) => await ModuleExtensions.Handle(graphQL, x, ct);
            Get["/GraphiQL/", true] = async (x, ct) => await ModuleExtensions.Handle(graphiQL, x, ct);
        }

        #endregion

        #region Methods

        private async Task<dynamic> GraphQL(dynamic x, CancellationToken ct)
        {
            var query = this.Bind<GraphQLQuery>();

            // Variables arrive as a JObject and are converted to GraphQL Inputs before execution.
            var inputs = new GraphQLSerializer().ReadNode<Inputs>(query.Variables);

            var result = await this._executer.ExecuteAsync(c =>
            {
                c.Schema = this._schema;
                c.Query = query.Query;
                c.OperationName = query.OperationName;
                c.Variables = inputs;
            }).ConfigureAwait(false);

            // Errors may be null after a successful run, in which case the null-conditional
            // comparison is false and the result is returned.
            if (result.Errors?.Count > 0)
            {
                throw new GraphQLException(result);
            }

            return result;
        }
        
        private Task<dynamic> GraphiQL(dynamic x, CancellationToken ct)
        {
            throw new System.NotImplementedException();
        }
        #endregion
    }
}
