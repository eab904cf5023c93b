/*
 * Message raised when a change of the selected mineral filter fails for one borehole; it carries
 * the borehole ID and the exception.
 */
using Mitatix.App.Common.Redux;
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class ChangeSelectedMineralFilterFailureMessage : Message, IBoreholeSpecific
    {
        public ChangeSelectedMineralFilterFailureMessage(string boreholeId, Exception exception) : base(Type)
        {
            Exception = exception;
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get;  }

        /// <summary>
        /// The type key handed to the Message base constructor; it matches the class name.
        /// </summary>
        public const string Type = "ChangeSelectedMineralFilterFailureMessage";

        public Exception Exception { get; }
    }
}
