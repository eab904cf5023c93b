/*
 * Wraps a ReportType with a display name and a description for a choice list. The constructor
 * fills both from a fixed switch that supports six report types.
 */
using System;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
    public class SelectableReportType
    {
        public SelectableReportType(ReportType reportType)
        {
            ReportType = reportType;
            // ReportType is set before the switch, but any other value, such as ReportType.None,
            // throws, so no instance exists for it.
            switch (reportType)
            {
                case ReportType.CoreLog:
                    DisplayName = "Core log (Lithology)";
                    ReportTypeDescription = "Lithology";
                    break;
                case ReportType.MultiSeriesSelection:
                    DisplayName = "Stacked Area";
                    ReportTypeDescription = "Mineral Report";
                    break;
                case ReportType.SingleSeriesSelection:
                    DisplayName = "Single Series";
                    ReportTypeDescription = "Spectral Series";
                    break;
                case ReportType.Boundary:
                    DisplayName = "Boundary Report";
                    ReportTypeDescription = "Boundary Report";
                    break;
                case ReportType.ClusteredCoreLog:
                    DisplayName = "Clustered Core Log";
                    ReportTypeDescription = "Clustered Core Log";
                    break;
                case ReportType.ThreeBand:
                    DisplayName = "Three Band";
                    ReportTypeDescription = "Three Band";
                    break;
                default:
                    throw new Exception("Unsupported report type " + reportType);
            }
        }

        /// <summary>
        /// The setters are public, so the texts can be changed after construction without
        /// ReportType changing to match.
        /// </summary>
        public string DisplayName { get; set; }
        public ReportType ReportType { get; set; }
        public string ReportTypeDescription { get; set; }

    }
}
