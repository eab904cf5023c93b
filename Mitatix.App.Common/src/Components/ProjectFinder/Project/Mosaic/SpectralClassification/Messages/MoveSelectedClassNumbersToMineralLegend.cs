/*
 * Message asking to move the selected class numbers into a mineral legend entry for one project
 * and borehole. It carries no class numbers itself, only the destination legend and the two IDs.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class MoveSelectedClassNumbersToMineralLegend : Message, IBoreholeSpecific, IProjectSpecific
    {
        public MoveSelectedClassNumbersToMineralLegend(string projectId, string boreholeId, EditableMineralClassMappingDisplay mineralLegend) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            MineralLegend = mineralLegend;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        /// <summary>
        /// The destination legend entry, stored as the reference passed in.
        /// </summary>
        public EditableMineralClassMappingDisplay MineralLegend { get; }

        public const string Type = "MoveSelectedClassNumbersToMineralLegend";
    }
}
