/*
 * Reports that loading a borehole's classification mappings threw. It carries the project id, the
 * borehole id and the exception from the read model call or the sort.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class FetchClassificationMappingsForBoreholeFailure : Redux.Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "FetchClassificationMappingsForBoreholeFailure";

        public FetchClassificationMappingsForBoreholeFailure(string projectId, string boreholeId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }

        public string BoreholeId { get; }
        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
