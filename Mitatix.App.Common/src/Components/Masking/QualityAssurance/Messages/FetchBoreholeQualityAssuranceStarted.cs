/*
 * Marks the start of a QAQC load for one borehole. It carries only the project and borehole ids,
 * which identify the entry a handler should treat as loading.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Messages
{
    public class FetchBoreholeQualityAssuranceStarted : Message, IBoreholeSpecific, IProjectSpecific
    {
        public const string Type = "FetchBoreholeQualityAssuranceStarted";

        public FetchBoreholeQualityAssuranceStarted(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
