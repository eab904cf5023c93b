/*
 * Reports the depth selected on a borehole, with the id of that borehole and the sender of the
 * message.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class ReportSelectedDepth : MvxMessage
    {
        public string BoreholeId { get; }
        public double SelectedDepth { get; }

        /// <summary>
        /// new hides the inherited Sender with a property of its own, holding the same constructor
        /// argument.
        /// </summary>
        public new object Sender { get; }

        public ReportSelectedDepth(object sender, string boreholeId, double depth) : base(sender)
        {
            Sender = sender;
            BoreholeId = boreholeId;
            SelectedDepth = depth;
        }
    }
}
