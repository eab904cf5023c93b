/*
 * An immutable message that carries the colour ranges fetched for one borehole in one project.
 * FetchBoreholeDetails dispatches it when its colour range request succeeds, stamped with the time
 * the result arrived.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public class FetchBoreholeColourRangesSucceeded : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "FetchBoreholeColourRangesSucceeded";
        public FetchBoreholeColourRangesSucceeded(string projectId, string boreholeId, Cachable<IEnumerable<ColourRange>> colourRanges, DateTime now) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            AtTime = now;
            ColourRanges = colourRanges;
        }

        public DateTime AtTime { get; }
        public string BoreholeId { get; }
        public string ProjectId { get; }
        /// <summary>
        /// The Cachable wrapper from the colour range read model is passed through as it is, not
        /// unwrapped into a plain list.
        /// </summary>
        public Cachable<IEnumerable<ColourRange>> ColourRanges { get; }
    }
}
