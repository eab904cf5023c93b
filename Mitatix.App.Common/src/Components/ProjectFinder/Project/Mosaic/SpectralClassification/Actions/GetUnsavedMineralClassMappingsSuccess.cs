/*
 * Delivers the unsaved mineral class mappings computed for one borehole of a project. They are
 * grouped by spectral classification filter, and each filter maps to its unsaved mappings. The
 * dictionary is whatever the comparison on the saved mappings returned, stored without copying.
 */
using System.Collections.Generic;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class GetUnsavedMineralClassMappingsSuccess : Message, IBoreholeSpecific, IProjectSpecific
    {
        public new const string Type = "GetUnsavedMineralClassMappingsSuccess";

        /// <summary>
        /// Each key is a spectral classification filter and each value lists the unsaved mappings
        /// for that filter.
        /// </summary>
        public SafeDictionary<SpectralClassificationFilter, IEnumerable<UnsavedMineralClassMapping>> UnsavedMineralClassMapping { get; }

        public string ProjectId { get; }

        public string BoreholeId { get; }

        public GetUnsavedMineralClassMappingsSuccess(string projectId, string boreholeId, SafeDictionary<SpectralClassificationFilter, IEnumerable<UnsavedMineralClassMapping>> unsavedMineralClassMapping) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            UnsavedMineralClassMapping = unsavedMineralClassMapping;
        }
    }
}
