/*
 * Message asking to remove a mineral legend entry from the classification of one project and
 * borehole.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class RemoveMineralGroupFromClassification : Message, IBoreholeSpecific, IProjectSpecific
    {
        public string BoreholeId { get; }
        public string ProjectId { get; }
        /// <summary>
        /// The legend entry to remove, stored as the reference passed in.
        /// </summary>
        public EditableMineralClassMappingDisplay MineralLegend { get; }

        public RemoveMineralGroupFromClassification(string projectId, string boreholeId, EditableMineralClassMappingDisplay mineralLegend) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            MineralLegend = mineralLegend;
        }
        /// <summary>
        /// The key is RemoveFromMineralLegends, not the class name, so any code matching on the
        /// string must use this value.
        /// </summary>
        public const string Type = "RemoveFromMineralLegends";
    }
}
