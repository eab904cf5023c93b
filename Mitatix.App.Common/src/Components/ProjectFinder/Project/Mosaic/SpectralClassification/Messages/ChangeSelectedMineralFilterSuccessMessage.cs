/*
 * Message reporting a new selected mineral filter for a borehole, identified by its Type constant,
 * with the borehole id exposed through IBoreholeSpecific. The constructor does not check the
 * filter for null.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class ChangeSelectedMineralFilterSuccessMessage : Message, IBoreholeSpecific
    {
        public const string Type = @"ChangeSelectedMineralFilterSuccessMessage";

        public ChangeSelectedMineralFilterSuccessMessage(string boreholeId, SpectralClassificationFilter filter) : base(Type)
        {
            SelectedSpectralClassificationFilter = filter;
            BoreholeId = boreholeId;
        }
        public SpectralClassificationFilter SelectedSpectralClassificationFilter { get; }
        public string BoreholeId { get; }
    }
}
