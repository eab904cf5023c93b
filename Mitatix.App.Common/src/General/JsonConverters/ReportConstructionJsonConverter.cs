/*
 * Returns a new report construction of the class named by the discriminator the polymorphic JSON
 * converter base reads, covering cluster, three-band and range heatmap constructions.
 */
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;

namespace Mitatix.App.Common.General.JsonConverters
{
    public class ReportConstructionJsonConverter : PolymorphicJsonObjectConverter<ReportConstruction>
    {
        protected override ReportConstruction Create(string objectType)
        {
            switch (objectType)
            {
                case "ClusterReportConstruction":
                    return new ClusterReportConstruction();
                case "ThreeBandReportConstruction":
                    return new ThreeBandReportConstruction();
                case "RangeHeatmapReportConstruction":
                    return new RangeHeatmapReportConstruction();
                default:
                    // Other names return null instead of a base ReportConstruction.
                    return null;
            }
        }
    }
}
