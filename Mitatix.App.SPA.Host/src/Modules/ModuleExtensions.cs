/*
 * Wraps asynchronous Nancy route handlers so that each request ends in a Response. The
 * object-returning overload serializes the handler's result to compact camelCase JSON using the
 * GraphQL execution-result and error converters. Both overloads then go through HandleFull, which
 * turns thrown exceptions into 404, 400 or 500 responses and writes GraphQL errors as a JSON body.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.SPA.Host.Modules.GraphQLModules;
using Mitatix.App.SPA.Host.Pages;
using GraphQL.Execution;
using ExecutionErrorJsonConverter = GraphQL.NewtonsoftJson.ExecutionErrorJsonConverter;
using ExecutionResultJsonConverter = GraphQL.NewtonsoftJson.ExecutionResultJsonConverter;
using Nancy;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Mitatix.App.SPA.Host.Modules {
    public static class ModuleExtensions {
        /// <summary>
        /// Applies only to successful results; GraphQL error bodies in HandleFull are written
        /// indented instead.
        /// </summary>
        private const Formatting JsonFormatting = Formatting.None;
        public static async Task<object> Handle(
            this Func<object, CancellationToken, Task<object>> requestHandler,
            dynamic queryParams,
            CancellationToken cancel) {
            // Adapts the object-returning handler to the Response shape HandleFull expects, so
            // exceptions from requestHandler or from serialization are caught there too.
            Func<dynamic, CancellationToken, Task<Response>> handler = async (x, ct) => {
                var data = await requestHandler(x, ct);
                var json = JsonConvert.SerializeObject(data, JsonFormatting, new JsonSerializerSettings {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    Converters = { new ExecutionResultJsonConverter(), new ExecutionErrorJsonConverter(new ErrorInfoProvider()) }
                });
                // Nancy's implicit conversion from string builds the response body from the JSON
                // text.
                var response = (Response) json;
                response.StatusCode = HttpStatusCode.OK;
                response.ContentType = "application/json";
                return response;
            };
            var task = HandleFull(handler, queryParams, cancel);
            var result = await task;
            return result;
        }

        public static Task<Response> Handle(
            this Func<object, CancellationToken, Task<Response>> requestHandler,
            dynamic queryParams,
            CancellationToken ct) {
            var result = HandleFull(requestHandler, queryParams, ct);
            return result;
        }

        private static async Task<Response> HandleFull(
            this Func<object, CancellationToken, Task<Response>> func,
            dynamic x, 
            CancellationToken ct) {
            // Exceptions become responses here rather than reaching Nancy; anything not matched by
            // a specific clause below ends as a 500 error page.
            try {
                return await func(x, ct);
            } catch (FileNotFoundException e) {
                var page = (Response) ErrorPage.NotFoundError(e);
                page.StatusCode = HttpStatusCode.NotFound;
                return page;
            } catch (FormatException e) {
                var page = (Response) ErrorPage.BadRequestError(e);
                page.StatusCode = HttpStatusCode.BadRequest;
                return page;
            } catch (GraphQLException e) {
                // Serializes the exception's Result with the same converters as the success path,
                // so clients get a GraphQL-shaped error body alongside status 400.
                Response response = JsonConvert.SerializeObject(e.Result, Formatting.Indented, 
                    new JsonSerializerSettings {
                        ContractResolver = new CamelCasePropertyNamesContractResolver(),
                        Converters = { new ExecutionResultJsonConverter(), new ExecutionErrorJsonConverter(new ErrorInfoProvider()) }
                    });
                response.StatusCode = HttpStatusCode.BadRequest;
                return response;
            } catch (Exception e) {
                var page = (Response) ErrorPage.InternalServerError(e);
                page.StatusCode = HttpStatusCode.InternalServerError;
                return page;
            }
        }
    }
}
