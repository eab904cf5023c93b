/*
 * Defines the three result messages for colourizing a project's spectral classification: success,
 * done and failure. Each passes its Type constant to the Message base as its type name and exposes
 * ProjectId through IProjectSpecific, so a handler can tell which project the outcome belongs to.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class ColourizeProjectSpectralClassificationSuccess : Message, IProjectSpecific
    {
        /// <summary>
        /// Passed to the base constructor as the message's type name, which distinguishes this
        /// outcome from the Done and Failure messages.
        /// </summary>
        public const string Type = "ColourizeProjectSpectralClassificationSuccess";
        public ColourizeProjectSpectralClassificationSuccess(
            string projectId, 
            Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel> availableSpectralFilters) : base(Type)
        {
            ProjectId = projectId;
            AvailableSpectralFilters = availableSpectralFilters;
        }
        public string ProjectId { get; }
        /// <summary>
        /// Maps each spectral filter to its classification mapping model; the constructor stores
        /// the caller's dictionary reference, so later changes the sender makes to it are visible
        /// through this property.
        /// </summary>
        public Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel> AvailableSpectralFilters { get; }
    }

    public class ColourizeProjectSpectralClassificationDone : Message, IProjectSpecific
    {
        public const string Type = "ColourizeProjectSpectralClassificationDone";
        /// <summary>
        /// Unlike the success message it carries no filter map, only the project id.
        /// </summary>
        public ColourizeProjectSpectralClassificationDone(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
        public string ProjectId { get; }
    }

    public class ColourizeProjectSpectralClassificationFailure : Message, IProjectSpecific
    {
        public const string Type = "ColourizeProjectSpectralClassificationFailure";

        public ColourizeProjectSpectralClassificationFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        /// <summary>
        /// The caught exception is kept as the object that was thrown, so a handler can read its
        /// message and stack trace.
        /// </summary>
        public Exception Exception { get; }
    }
}
