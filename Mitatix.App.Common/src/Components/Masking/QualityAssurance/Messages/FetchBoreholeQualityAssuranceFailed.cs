/*
 * Reports that loading QAQC data for one borehole failed. It carries the project and borehole ids
 * and the exception, so handlers keyed on either id can find the affected entry and read the
 * error.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Messages
{
    public class FetchBoreholeQualityAssuranceFailed : Message, IBoreholeSpecific, IProjectSpecific
    {
        public const string Type = "FetchBoreholeQualityAssuranceFailed";

        public FetchBoreholeQualityAssuranceFailed(string projectId, string boreholeId, Exception exception) : base(Type)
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
