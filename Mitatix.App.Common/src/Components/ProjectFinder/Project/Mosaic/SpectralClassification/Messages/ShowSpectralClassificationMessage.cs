/*
 * Message that sets whether spectral classification is active for one project and borehole.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class ShowSpectralClassificationMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        public bool IsSpectralClassificationActive { get; }
        public string BoreholeId { get; }
        public string ProjectId { get; }

        /// <summary>
        /// When isVisible is left out it defaults to false, so the message then turns the
        /// classification off. The value is exposed as IsSpectralClassificationActive.
        /// </summary>
        public ShowSpectralClassificationMessage(string projectId, string boreholeId, bool isVisible = false)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            IsSpectralClassificationActive = isVisible;
        }

        public const string Type = "ShowSpectralClassificationMessage";
    }
}
