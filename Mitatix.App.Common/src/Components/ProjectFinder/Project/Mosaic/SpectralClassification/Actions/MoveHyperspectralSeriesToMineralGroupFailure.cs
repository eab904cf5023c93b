/*
 * Reports that moving series into a mineral group failed. It carries the caught exception together
 * with the project id, borehole id and filter of the move that was attempted, so the failure can
 * be tied to the Started message sent earlier for the same values.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
    using Mitatix.App.Common.Redux;

    public class MoveHyperspectralSeriesToMineralGroupFailure : Message, IBoreholeSpecific, IProjectSpecific
    {
        public const string Type = "MoveHyperspectralSeriesToMineralGroupFailure";

        public MoveHyperspectralSeriesToMineralGroupFailure(string projectId, string boreholeId, SpectralClassificationFilter filter, Exception exception)
            : base(Type)
        {
            this.ProjectId = projectId;
            this.BoreholeId = boreholeId;
            this.Exception = exception;
            this.SpectralClassificationFilter = filter;
        }

        /// <summary>
        /// The exception caught by Run, including any thrown inside the background task.
        /// </summary>
        public Exception Exception { get; }

        public SpectralClassificationFilter SpectralClassificationFilter { get; }

        public string ProjectId { get; }

        public string BoreholeId { get; }
    }
}
