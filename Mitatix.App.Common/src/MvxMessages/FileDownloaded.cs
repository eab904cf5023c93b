/*
 * Reports through the MvvmCross messenger that a download finished, with its duration and size.
 * Both values are fixed at construction.
 */
using MvvmCross.Plugins.Messenger;
using System;

namespace Mitatix.App.Common.MvxMessages
{
    public class FileDownloaded : MvxMessage
    {
        public TimeSpan DownloadDuration { get; }
        public long Size { get; }
        public FileDownloaded(object sender, TimeSpan downloadDuration, long size) : base(sender)
        {
            DownloadDuration = downloadDuration;
            Size = size;
        }
    }
}
