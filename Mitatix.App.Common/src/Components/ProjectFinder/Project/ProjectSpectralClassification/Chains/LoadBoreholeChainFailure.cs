namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Chains
{
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
    using System;
    using Mitatix.App.Common.Redux;

    /// <summary>
    /// This message records that a LoadBoreholeChain AsyncAction failed, and the reason
    /// why it failed. It is dispatched by the LoadBoreholeChain AsyncAction.
    /// </summary>
    public class LoadBoreholeChainFailure
        : Message, IProjectSpecific, IBoreholeSpecific
    {
        /// <summary>
        /// Reducers and listeners match on this string, so it has to stay unique among message
        /// types and must not be renamed.
        /// </summary>
        public const string Type = "LoadBoreholeChainFailure";

        /// <summary>
        /// The exception is kept as given and is not wrapped, so handlers see the original failure
        /// and its stack trace.
        /// </summary>
        public LoadBoreholeChainFailure(
            string projectId,
            string boreholeId,
            Exception exception)
            : base(Type)
        {
            this.ProjectId = projectId;
            // Of the three values, only the borehole id can be reassigned after construction; the
            // project id and the exception are fixed.
            this.BoreholeId = boreholeId;
            this.Exception = exception;
        }

        /// <summary>
        /// The project in which the load of this borehole chain failed.
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// The borehole whose chain failed to load.
        /// </summary>
        public string BoreholeId { get; set; }

        /// <summary>
        /// The reason the load of this borehole chain failed.
        /// </summary>
        public Exception Exception { get; }
    }
}
