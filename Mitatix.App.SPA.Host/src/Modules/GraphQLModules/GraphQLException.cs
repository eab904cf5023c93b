/*
 * Exception that carries a failed GraphQL execution result, so whoever catches it can read the
 * errors from Result.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules
{
    using System;
    using GraphQL;

    public class GraphQLException : Exception
    {
        #region Constructors

        public GraphQLException(ExecutionResult result)
        {
            this.Result = result;
        }

        #endregion

        #region Properties

        public ExecutionResult Result { get; }

        #endregion
    }
}
