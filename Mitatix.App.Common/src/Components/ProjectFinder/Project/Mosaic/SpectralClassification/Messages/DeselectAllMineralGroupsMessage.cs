/*
 * Message for deselecting every mineral group of a borehole. It implements both IProjectSpecific
 * and IBoreholeSpecific, backed by the two IDs given to the constructor.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class DeselectAllMineralGroupsMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        public DeselectAllMineralGroupsMessage(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }

        /// <summary>
        /// The type key passed to the Message base constructor.
        /// </summary>
        public const string Type = "DeselectAllMineralGroupsMessage";
    }
}
