/*
 * Message raised when a spectral tab is selected. It carries the chosen SpectralTabItem with the
 * project ID and borehole ID.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class TabControlSelectedMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        public TabControlSelectedMessage(string projectId, string boreholeId, SpectralTabItem selected) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            SelectedSpectralTabItem = selected;
        }
        public string ProjectId { get; }
        public string BoreholeId { get; }
        public SpectralTabItem SelectedSpectralTabItem { get; }

        /// <summary>
        /// The type key passed to the Message base constructor.
        /// </summary>
        public const string Type = "TabControlSelectedMessage";
    }
}
