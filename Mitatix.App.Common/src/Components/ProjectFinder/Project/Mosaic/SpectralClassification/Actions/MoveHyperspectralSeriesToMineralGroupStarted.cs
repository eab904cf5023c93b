/*
 * Announces that a move of series into a mineral group has begun for a project, borehole and
 * classification filter. Run dispatches it before the background work starts and always follows it
 * with either a Success or a Failure message for the same three values.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    using System.Diagnostics.CodeAnalysis;

    using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
    using Mitatix.App.Common.Redux;

    public class MoveHyperspectralSeriesToMineralGroupStarted : Message, IBoreholeSpecific, IProjectSpecific
    {
        public const string Type = "MoveHyperspectralSeriesToMineralGroupStarted";

        /// <summary>
        /// Only stores the values; the filter is never null here, since Run returns before
        /// dispatching when it is.
        /// </summary>
        public MoveHyperspectralSeriesToMineralGroupStarted(string projectId, string boreholeId, SpectralClassificationFilter filter)
            : base(Type)
        {
            this.ProjectId = projectId;
            this.BoreholeId = boreholeId;
            this.SpectralClassificationFilter = filter;
        }

        public string ProjectId { get; }

        public string BoreholeId { get; }

        public SpectralClassificationFilter SpectralClassificationFilter { get; }
    }
}
