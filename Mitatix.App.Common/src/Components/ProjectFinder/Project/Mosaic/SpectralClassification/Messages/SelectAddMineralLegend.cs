/*
 * Message for the SelectAddMineralLegend event of one borehole. It carries the legend entry
 * concerned, with no project ID.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class SelectAddMineralLegend : Message, IBoreholeSpecific
    {
        public SelectAddMineralLegend(string boreholeId, EditableMineralClassMappingDisplay mineralLegend) : base(Type)
        {
            BoreholeId = boreholeId;
            MineralLegend = mineralLegend;
        }

        public string BoreholeId { get; }
        public EditableMineralClassMappingDisplay MineralLegend { get; }

        /// <summary>
        /// The key is separate from SelectMineralLegend's, so the two are told apart by their type
        /// string.
        /// </summary>
        public const string Type = "SelectAddMineralLegend";
    }
}
