/*
 * Message for expanding one borehole's mineral groups. It stores a project ID too but implements
 * only IBoreholeSpecific.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class ExpandMineralGroupsMessage : Message, IBoreholeSpecific
    {
        public ExpandMineralGroupsMessage(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }

        public const string Type = "ExpandMineralGroupsMessage";
    }
}
