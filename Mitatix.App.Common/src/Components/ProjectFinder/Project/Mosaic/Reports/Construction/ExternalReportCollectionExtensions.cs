/*
 * Recognise constructed report collections by the ObjectType string of their construction; a null
 * collection or construction gives false.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction
{
    public static class ExternalReportCollectionExtensions
    {
        public static bool IsRgbReport(this ExternalReportCollection externalReportType)
        {
            // Compared against a literal, while the cluster check uses
            // ClusterReportConstruction._ObjectType.
            return externalReportType?.Construction?.ObjectType == "ThreeBandReportConstruction";
        }

        public static bool IsClusterReport(this ExternalReportCollection externalReportType)
        {
            return externalReportType?.Construction?.ObjectType == ClusterReportConstruction._ObjectType;
        }
    }
}
