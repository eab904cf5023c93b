/*
 * Reports that the hover depth changed for a borehole. The borehole id and the depth are fixed at
 * construction.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class ReportHoverDepthChanged : MvxMessage
    {
        public ReportHoverDepthChanged(object sender, string boreholeId, double depth) : base(sender)
        {
            BoreholeId = boreholeId;
            HoverDepth = depth;
        }

        public string BoreholeId { get; }

        public double HoverDepth { get; }
    }
}
