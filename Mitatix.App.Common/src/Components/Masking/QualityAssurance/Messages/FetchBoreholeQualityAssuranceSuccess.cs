/*
 * Delivers the QAQC box metadata loaded for one borehole, together with the project and borehole
 * ids and the time the result was produced.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.Quality;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Messages
{
    public class FetchBoreholeQualityAssuranceSuccess : Message, IBoreholeSpecific, IProjectSpecific
    {
        public const string Type = "FetchQualityAssuranceSuccess";

        public FetchBoreholeQualityAssuranceSuccess(string projectId, string boreholeId,
            IEnumerable<BoxQAQCMetaDataDto> boreholeData, DateTime now) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            // The sequence is stored as passed, so a lazy enumerable would be evaluated again each
            // time it is read.
            BoreholeMetaData = boreholeData;
            // Whatever time the caller passes is stored here unchanged.
            Time = now;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public IEnumerable<BoxQAQCMetaDataDto> BoreholeMetaData { get; }
        public DateTime Time { get; }
    }
}
