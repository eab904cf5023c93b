/*
 * Values read once by the ReportSelectionModel constructor; Settings must be non-null there,
 * ReportName too when Sensor is set, and a null ReportTypeString lets ReportType pick the Type
 * label.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.Settings;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports.Models
{
    public class ReportSelectionModelOptions
    {
        public string ReportName { get; set; }
        public string ProductId { get; set; }
        public Sensor? Sensor { get; set; }
        public List<string> Intervals { get; set; }
        public ReportType ReportType { get; set; }
        public SettingsState Settings { get; set; }

        public bool IsImportedReport { get; set; }
        public bool IsBoundaryData { get; set; }

        public string ReportTypeString { get; set; }
    }
}
