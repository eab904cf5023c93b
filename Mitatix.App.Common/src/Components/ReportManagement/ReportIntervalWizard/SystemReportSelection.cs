/*
 * Groups the file entries of one report for selection. The name and type come from the first
 * entry, while file type ids and sensors are de-duplicated across all entries.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
    public class SystemReportSelection 
    {
        public bool IsSelected { get; set; }
        
        public List<BoreholeReportModel> Reports { get; } = new List<BoreholeReportModel>();
        
        public string ReportName => Reports.FirstOrDefault()?.ReportName;

        public IEnumerable<int> ReportFileTypeIds => Reports.Select(x => x.File.FileTypeId).Distinct();
        /// <summary>
        /// Each raw SensorId is cast to the Sensor enum before duplicates are removed.
        /// </summary>
        public IEnumerable<Sensor> Sensors => Reports.Select(x => (Sensor)x.File.SensorId).Distinct();

        /// <summary>
        /// Needs at least one entry. The metadata step lists only entries that have one.
        /// </summary>
        public ReportType ReportType => Reports.FirstOrDefault().ReportType;
    }
}
