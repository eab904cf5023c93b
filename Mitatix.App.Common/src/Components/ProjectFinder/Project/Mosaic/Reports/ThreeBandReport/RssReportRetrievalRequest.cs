using System;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport
{
    /// <summary>
    /// Asks the report service for a three-band report by borehole and report id, when its set
    /// data cannot be read from disk.
    /// </summary>
    public class RssReportRetrievalRequest : IReportRetrievalRequest
    {
        public RssReportRetrievalRequest(string projectId, string boreholeId, string reportId)
        {
            // The report's file sits in the borehole's group; with no known modification date
            // any stored copy is taken as current.
            FileKey = new FileKey(boreholeId, reportId, DateTime.MinValue);
        }

        public IFileKey FileKey { get; }

        public ReportType ReportType => ReportType.ThreeBand;

        public bool IsZeroNull => false;

        public bool IsChipReport => false;
    }
}
