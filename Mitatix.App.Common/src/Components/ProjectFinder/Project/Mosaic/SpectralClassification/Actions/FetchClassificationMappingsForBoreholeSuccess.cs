/*
 * Carries the result of a successful fetch for one borehole, tagged with the project id and
 * borehole id.
 */
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class FetchClassificationMappingsForBoreholeSuccess : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "FetchClassificationMappingsForBoreholeSuccess";

        /// <summary>
        /// The list is already sorted by each mapping's sensor hyperspectral index, so it arrives
        /// in that order.
        /// </summary>
        public List<ClassificationMapping> ClassificationMappings { get; }
        public string BoreholeId { get; }
        public string ProjectId { get; }

        public FetchClassificationMappingsForBoreholeSuccess(string projectId, string boreholeId, List<ClassificationMapping> classificationMappings) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            ClassificationMappings = classificationMappings;
        }
    }
}
