/*
 * A Redux message with a fixed type string, passed to its base constructor. It carries no other
 * data.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class MainDashboardStartedMessage : Redux.Message
    {
        public new const string Type = "MainDashboardStartedMessage";

        public MainDashboardStartedMessage() : base(Type)
        {
        }
    }
}
