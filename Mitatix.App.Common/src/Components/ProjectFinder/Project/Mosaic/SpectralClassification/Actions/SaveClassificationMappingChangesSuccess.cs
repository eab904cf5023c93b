/*
 * Defines a message that carries a project id, a borehole id and a list of classification
 * mappings, and tags itself with its own class name as its message type.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    /// <summary>
    /// Dispatched only when the write service reports success. It carries the exact mappings that
    /// were saved, already flagged and filtered.
    /// </summary>
    public class SaveClassificationMappingChangesSuccess : Message, IBoreholeSpecific, IProjectSpecific
    {
        /// <summary>
        /// Passed to the base constructor, so every instance reports this class name as its message
        /// type.
        /// </summary>
        public const string Type = nameof(SaveClassificationMappingChangesSuccess);

        public SaveClassificationMappingChangesSuccess(string projectId, string boreholeId, List<ClassificationMapping> classificationMappings) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            // The caller's list reference is stored as is, so later changes to that list show
            // through this property.
            ClassificationMappings = classificationMappings;
        }
        public List<ClassificationMapping> ClassificationMappings { get; }
        public string BoreholeId { get; }
        /// <summary>
        /// All three properties are get-only and are set only by the constructor.
        /// </summary>
        public string ProjectId { get; }
    }
}
