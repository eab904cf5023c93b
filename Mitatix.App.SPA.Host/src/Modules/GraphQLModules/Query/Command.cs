/*
 * Model of an available command.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    public class Command
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Derived on each read: a Name of "export" yields "command/export".
        /// </summary>
        public string Path => "command/" + this.Name;
    }
}
