/*
 * Message asking to remove the empty mineral groups of one project and borehole. It carries only
 * the two IDs, which back IProjectSpecific and IBoreholeSpecific.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class RemoveEmptyMineralGroupsMessage : Message, IBoreholeSpecific, IProjectSpecific
    {
        public RemoveEmptyMineralGroupsMessage(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }

        /// <summary>
        /// The type key passed to the Message base constructor.
        /// </summary>
        public const string Type = "RemoveEmptyMineralGroupsMessage";
    }
}
