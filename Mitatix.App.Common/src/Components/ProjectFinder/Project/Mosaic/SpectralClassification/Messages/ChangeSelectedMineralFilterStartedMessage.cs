/*
 * Message raised when a change of the selected spectral classification filter begins for one
 * borehole; it carries the new filter and the borehole ID.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class ChangeSelectedMineralFilterStartedMessage : Message, IBoreholeSpecific
    {

        public ChangeSelectedMineralFilterStartedMessage(string boreholeId, SpectralClassificationFilter filter) : base(Type)
        {
            SelectedSpectralClassificationFilter = filter;
            BoreholeId = boreholeId;
        }

        public SpectralClassificationFilter SelectedSpectralClassificationFilter { get; }
        public string BoreholeId { get;  }

        /// <summary>
        /// The type key passed to the base constructor; it differs from the failure message's key.
        /// </summary>
        public const string Type = "ChangeSelectedMineralFilterStartedMessage";
    }
}
