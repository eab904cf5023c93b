/*
 * Reports that computing a borehole's unsaved mineral class mappings failed. It carries the
 * project id, the borehole id and the exception from any step of the action, including the
 * comparison run on the thread pool.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class GetUnsavedMineralClassMappingsFailure : Message, IBoreholeSpecific, IProjectSpecific
    {
        public new const string Type = "GetUnsavedMineralClassMappingsFailure";

        /// <summary>
        /// Whatever the started dispatch, the state lookup or the mapping comparison threw.
        /// </summary>
        public Exception Exception { get; }

        public string ProjectId { get; }
        public string BoreholeId { get; }

        public GetUnsavedMineralClassMappingsFailure(string projectId, string boreholeId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }
    }
}
