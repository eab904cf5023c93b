/*
 * Reports that configuring the library retriever or refreshing the class flags threw for this
 * filter. It carries the project id, borehole id and filter together with the exception.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Redux;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class ConfigureMineralClassMappingsLibraryDataFailure : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "ConfigureMineralClassMappingsLibraryDataFailure";

        public ConfigureMineralClassMappingsLibraryDataFailure(string projectId, string boreholeId, SpectralClassificationFilter filter, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            // This is either the wrapper "Unable to configure library retriever", with the
            // original error as its inner exception, or one of the mapping errors thrown while
            // refreshing flags.
            Exception = exception;
            SpectralClassificationFilter = filter;
        }

        public Exception Exception { get; }
        public SpectralClassificationFilter SpectralClassificationFilter { get; }
        public string BoreholeId { get; }
        public string ProjectId { get; }
    }
}
