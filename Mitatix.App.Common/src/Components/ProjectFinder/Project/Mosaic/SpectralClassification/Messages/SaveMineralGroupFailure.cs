/*
 * Message raised when saving a mineral group fails. It carries the project ID, the borehole ID and
 * the exception raised.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class SaveMineralGroupFailure : Message, IProjectSpecific, IBoreholeSpecific
    {
        public string ProjectId { get; }
        public string BoreholeId { get; }
        public Exception Exception { get; }

        public SaveMineralGroupFailure(string projectId, string boreholeId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }

        /// <summary>
        /// The type key passed to the Message base constructor; the started and success messages
        /// each use their own key.
        /// </summary>
        public const string Type = "SaveMineralGroupFailure";
    }
}
