using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.Files;

namespace IXTADOR.Shared.Services.Report.DataTransferObjects {
    /// <summary>
    /// Products available for the project.
    /// </summary>
    public class ProjectReportProducts {

        public string Name { get; set; }
        public ReportType ReportType { get; set; }

        /// <summary>
        /// Dictionary of the reports available for the given project.
        /// </summary>
        public Dictionary<string, IEnumerable<BoreholeReportInfo>> Intervals { get; set; }

        /// <summary>
        /// True for report families matched by a case-insensitive prefix of the name. A null name
        /// gives false instead of throwing.
        /// </summary>
        public bool IsZeroNull() {
            var name = Name?.ToLower() ?? "";

            return name.StartsWith("wavelength mean report") ||
                   name.StartsWith("additional wavelength mean report") ||
                   name.StartsWith("asym mean report") ||
                   name.StartsWith("fwhm mean report") ||
                   name.StartsWith("wavelength mean profile report") ||
                   name.StartsWith("additional wavelength mean profile report") ||
                   name.StartsWith("selected wavelength mean report") ||
                   name.StartsWith("index mean report") ||
                   name.StartsWith("additional index mean report") ||
                   name.StartsWith("mineral index report") ||
                   name.StartsWith("additional mineral index report") ||
                   name.StartsWith("spectral index report") ||
                   name.StartsWith("additional spectral index report") ||
                   name.StartsWith("additional spectral index profile report");
        }

    }

    /// <summary>
    /// Basic information about a report.
    /// </summary>
    public class BoreholeReportInfo: IFileKey {
        /// <summary>Borehole ID that contains the report.</summary>
        public string BoreholeId { get; set; }   
        /// <summary>Which camera has the report.</summary>
        public Sensor SensorId{ get; set; }
        /// <summary>File id of the report.</summary>
        public string FileId { get; set; }
        /// <summary>File group id to which the report belongs.</summary>
        public string FileGroupId { get; set; }
        /// <summary>Represents the date that the file was modified in utc.</summary>
        /// <value>The milliseconds since epoch.</value>
        [Newtonsoft.Json.JsonConverter(typeof(General.Parsing.UnixDateTimeConverter))]
        public DateTime DateModified { get; set; }

    }
}
