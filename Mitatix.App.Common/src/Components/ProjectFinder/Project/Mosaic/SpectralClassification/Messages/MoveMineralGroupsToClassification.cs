/*
 * Message asking to move a set of display mineral groups into the classification of one project
 * and borehole.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class MoveMineralGroupsToClassification : Message, IBoreholeSpecific, IProjectSpecific
    {
        public string BoreholeId { get; }
        /// <summary>
        /// Holds the reference passed to the constructor; a lazily built sequence is only
        /// enumerated when a reader walks it, so its contents can differ from those at
        /// construction.
        /// </summary>
        public IEnumerable<DisplayMineralGroup> MineralGroups { get; }
        public string ProjectId { get; }

        public MoveMineralGroupsToClassification(string projectId, string boreholeId, IEnumerable<DisplayMineralGroup> mineralGroups) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            MineralGroups = mineralGroups;
        }

        /// <summary>
        /// The type key passed to the Message base constructor.
        /// </summary>
        public const string Type = "MoveMineralGroupsToClassification";


    }
}
