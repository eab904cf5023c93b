/*
 * Carries a download progress percentage through the MvvmCross messenger. The value is set once,
 * in the constructor.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class DownloadProgress : MvxMessage
    {
        public DownloadProgress(object sender, double progressPercentage) : base(sender)
        {
            ProgressPercentage = progressPercentage;
        }
        public double ProgressPercentage { get; private set; }
    }
}
