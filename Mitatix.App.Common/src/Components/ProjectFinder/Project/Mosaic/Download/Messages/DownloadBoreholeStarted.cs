/*
 * Message announcing that a borehole download has started, carrying the project and borehole ids
 * it concerns.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class DownloadBoreholeStarted : Message, IBoreholeSpecific
    {
        /// <summary>
        /// Handed to the base constructor; reducers switch on this string to pick the case for this
        /// message.
        /// </summary>
        public const string Type = "DownloadBoreholeStarted";

        public DownloadBoreholeStarted(string projectId, string boreholeId)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
