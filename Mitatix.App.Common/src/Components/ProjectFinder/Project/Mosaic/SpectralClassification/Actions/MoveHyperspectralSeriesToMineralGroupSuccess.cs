/*
 * Reports a finished move of series into a mineral group. Result is the copied mapping dictionary
 * that Run built on its background task, and SpectralClassificationFilter names the entry whose
 * mappings the move changed. The project and borehole ids match those sent in the Started message
 * for the same move.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    using System.Diagnostics.CodeAnalysis;

    using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
    using Mitatix.App.Common.General;
    using Mitatix.App.Common.Redux;

    using MvvmCross.Core.ViewModels;

    public class MoveHyperspectralSeriesToMineralGroupSuccess : Message, IBoreholeSpecific, IProjectSpecific
    {
        public const string Type = "MoveHyperspectralSeriesToMineralGroupSuccess";

        public MoveHyperspectralSeriesToMineralGroupSuccess(string projectId, string boreholeId, SpectralClassificationFilter filter, SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>> result)
            : base(Type)
        {
            this.ProjectId = projectId;
            this.BoreholeId = boreholeId;
            this.Result = result;
            this.SpectralClassificationFilter = filter;
        }

        /// <summary>
        /// Holds every filter's mappings, keyed by filter. Entries other than the one for
        /// SpectralClassificationFilter are copies of the state that Run read, left unchanged by
        /// the move.
        /// </summary>
        public SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>> Result { get; }

        public SpectralClassificationFilter SpectralClassificationFilter { get; }

        public string BoreholeId { get; }

        public string ProjectId { get; }
    }
}
