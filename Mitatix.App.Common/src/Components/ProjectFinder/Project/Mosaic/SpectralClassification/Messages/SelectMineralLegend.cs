/*
 * Message for selecting one mineral legend entry in a borehole. It carries the entry and the
 * borehole ID, with no project ID.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class SelectMineralLegend : Message, IBoreholeSpecific
    {
        public SelectMineralLegend(string boreholeId, EditableMineralClassMappingDisplay mineralLegend) : base(Type)
        {
            BoreholeId = boreholeId;
            MineralLegend = mineralLegend;
        }

        public string BoreholeId { get; }
        public EditableMineralClassMappingDisplay MineralLegend { get; }

        /// <summary>
        /// The key is separate from SelectAddMineralLegend's, so the two are told apart by their
        /// type string.
        /// </summary>
        public const string Type = "SelectMineralLegend";
    }
}
