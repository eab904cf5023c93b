/*
 * Message for collapsing one borehole's mineral groups. It stores a project ID too but implements
 * only IBoreholeSpecific, so it is not an IProjectSpecific.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class CollapseMineralGroupsMessage : Message, IBoreholeSpecific
    {
        public CollapseMineralGroupsMessage(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }

        public const string Type = "CollapseMineralGroupsMessage";
    }
}
