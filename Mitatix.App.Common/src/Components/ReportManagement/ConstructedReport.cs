/*
 * An ImportedReport that also carries a settable ReportConstruction, whose ObjectType the
 * extension methods inspect to classify the report.
 */
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services;
using System.Net.Http;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ReportManagement
{
    public class ConstructedReport: ImportedReport
    {
        public ReportConstruction Construction { get; set; }
        public ConstructedReport() {}
    }
}
