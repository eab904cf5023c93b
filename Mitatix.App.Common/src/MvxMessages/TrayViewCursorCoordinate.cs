/*
 * Sends a FocusPointInfo through the messenger, together with an Original flag that defaults to
 * true when the caller omits it.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Services.Image;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class TrayViewCursorCoordinate : MvxMessage
    {
        public FocusPointInfo Info { get; }
        public bool Original { get; }

        public TrayViewCursorCoordinate(object sender, FocusPointInfo info, bool original = true) : base(sender)
        {
            Original = original;
            Info = info;
        }
    }
}
