/*
 * Message dispatched when saving classification mappings fails. It carries the project and
 * borehole ids and the exception caught by SaveClassificationMappingChanges, including the one
 * raised when the write model returns false.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class SaveClassificationMappingChangesFailure : Message, IBoreholeSpecific
    {
        public const string Type = nameof(SaveClassificationMappingChangesFailure);

        public SaveClassificationMappingChangesFailure(string projectId, string boreholeId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public Exception Exception { get; }
    }
}
