/*
 * Signals that applying an update has begun; the reducer marks ApplyUpdate busy, which the dialog
 * shows as downloading.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Update.Actions
{
    public class AppyAppUpdateStarted : Message
    {
        public const string Type = "AppyAppUpdateStarted";

        public AppyAppUpdateStarted() : base(Type)
        {
        }
    }
}
