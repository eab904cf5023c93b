/*
 * Message reporting a failed borehole download with an error text. DownloadState.Reduce has no
 * case for it, so the borehole's entry and step stay as they were.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class DownloadBoreholeFailed : Message, IBoreholeSpecific
    {
        public const string Type = nameof(DownloadBoreholeFailed);

        public DownloadBoreholeFailed(string boreholeId, string errorMessage) : base(Type)
        {
            BoreholeId = boreholeId;
            ErrorMessage = errorMessage;
        }

        public string BoreholeId { get; }
        public string ErrorMessage { get; }
    }
}
