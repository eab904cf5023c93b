/*
 * Exposes POST /command/{CommandName}. The name selects an entry from AvailableCommands, that
 * entry's function runs against the handler's current state, and the resulting message is passed
 * to ICommandHandler, which answers 204 No Content on success.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.SPA.Host.Modules.GraphQLModules;
using Nancy;
using Newtonsoft.Json;

namespace Mitatix.App.SPA.Host.Modules.CommandModule
{
    public class CommandModule : NancyModule
    {
        private readonly ICommandHandler _commandHandler;
        public const string CommandRoot = "command";

        public CommandModule(
            ICommandHandler commandHandler)
        {
            _commandHandler = commandHandler;

            System.Func<dynamic, CancellationToken, Task<Response>> handleCommand = HandleCommand;

            // The true flag registers an async route, and each request goes through
            // ModuleExtensions.Handle, which receives HandleCommand along with the route
            // parameters.
            Post["/command/{CommandName}", true] = async (x, ct) =>
                await ModuleExtensions.Handle(handleCommand, x, ct);
        }

        private async Task<Response> HandleCommand(dynamic x, CancellationToken ct)
        {
            string commandName = x.CommandName;

            // Matching ignores case, so /command/goback finds GoBack. An unknown name makes First
            // throw InvalidOperationException.
            GraphQLModules.Query.Command command = AvailableCommands.Commands.Keys
                .First(c => string.Equals(c.Name, commandName, System.StringComparison.InvariantCultureIgnoreCase));

            var message = AvailableCommands.Commands[command].Invoke(_commandHandler.State);
            // A null message means the command has no effect in the current state, for example
            // GoBack outside mask editing, and it is reported as an ArgumentException.
            if (message == null)
            {
                throw new System.ArgumentException("No message found for command");
            }

            await _commandHandler.Handle(message);

            return new Response()
            {
                StatusCode = HttpStatusCode.NoContent
            };
        }
    }
}
