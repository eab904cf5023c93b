/*
 * Model of a box lock: its owner and its expiry, kept as text.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    public class Lock
    {
        public string Owner { get; set; }

        public string Expires { get; set; }
    }
}
