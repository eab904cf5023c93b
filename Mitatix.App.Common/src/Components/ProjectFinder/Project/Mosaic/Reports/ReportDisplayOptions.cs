/*
 * Holds, as plain settable properties, what a report view needs to open and show a report: its
 * file key, type, client, project and borehole ids, graph and legend choices, export flag,
 * retrieval request, sensor and source workspace entry. It has no logic of its own, so any
 * consumer must check which properties were filled in.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class ReportDisplayOptions
    {
        public IFileKey Key { get; set; }
        public ReportType Type { get; set; }
        public string ClientId { get; set; }
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public string Name { get; set; }
        public string SelectedSeries { get; set; }
        public MineralLegendHolder LegendHolder { get; set; }
        public int FileTypeId { get; set; }
        public bool CanBeExported { get; set; }
        public IReportRetrievalRequest RetrievalRequest { get; set; }
        public Sensor SensorId { get; set; }
        public ReportGraphTypeModel SelectedGraphType { get; set; }        

        /// <summary>
        /// The workspace entry the report is opened from, whose settings the report takes on.
        /// </summary>
        public WorkspaceReport OriginalReport { get; set; }
    }
}
