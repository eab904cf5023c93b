/*
 * Message asking to select every mineral group of one borehole. It stores a project ID too but
 * implements only IBoreholeSpecific.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class SelectAllMineralGroupsMessage : Message, IBoreholeSpecific
    {
        public SelectAllMineralGroupsMessage(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }

        public const string Type = "SelectAllMineralGroupsMessage";
    }
}
