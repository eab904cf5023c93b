/*
 * Maps a serialized type discriminator to a new report for the polymorphic JSON converter base:
 * "ConstructedReport" gives a ConstructedReport, and any other value gives a plain ImportedReport.
 */
using Mitatix.App.Common.Components.ReportManagement;
using IXTADOR.Shared.Services.General.Parsing;

namespace Mitatix.App.Common.General.JsonConverters
{
    public class ConstructedReportJsonConverter : PolymorphicJsonObjectConverter<ImportedReport>
    {
        protected override ImportedReport Create(string objectType)
        {
            if (objectType == "ConstructedReport")
            {
                return new ConstructedReport();
            }

            return new ImportedReport();
        }
    }
}
