using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.Settings;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Report.DataTransferObjects {

    /// <summary>
    /// Root of the report catalogue: categories, then report types, then intervals, then file
    /// groups.
    /// </summary>
    public class BoreholeReportProductModel {
        public List<ReportCategory> ReportCategories { get; set; }
    }

    public class ReportCategory {
        public string Name { get; set; }
        public List<BoreholeReportType> Reports { get; set; }
    }

    public class BoreholeReportType {
        public string Name { get; set; }
        public string AliasName { get; set; }
        public string Description { get; set; }
        public List<ReportInterval> Intervals { get; set; }

        [JsonIgnore]
        public ReportInterval SmallestInterval {
            get {
                // Reports without an interval sort first, because null orders before any value. An
                // empty list returns null, and a null Intervals list throws.
                return Intervals.OrderBy(x => x.Interval).FirstOrDefault();
            }
        }
    }

    public class ReportInterval {
        /// <summary>
        /// The converter handles the interval as a string or a null in JSON.
        /// </summary>
        [JsonConverter(typeof(Services.General.Parsing.NullStringDoubleConverter))]
        public double? Interval { get; set; }
        public List<BoreholeReportModel> ReportFileGroups { get; set; }
    }

    /// <summary>
    /// Model to persist the information about the mineral colours and names with
    /// the reports models.
    /// </summary>
    public class Legend {
        /// <summary>List of minerals that exist in the report.</summary>
        public LegendMineral[] Mineral { get; set; }
    }

    /// <summary>
    /// Information pertaining to the instance where the given mineral
    /// exists in the report.
    /// </summary>
    public class LegendMineral {

        /// <summary>The name of the mineral (i.e. amphibole)</summary>
        public string Name { get; set; }

        /// <summary>A description of the mineral.</summary>
        public string Description { get; set; }

        /// <summary>RGB value separated by commas.</summary>
        public string RGB { get; set; }

        /// <summary>The shortcode for the mineral if it has one</summary>
        public string Shortcode { get; set; }

        /// <summary>The class numbers that the mineral belongs to</summary>
        public string Classnumbers { get; set; }
    }

    /// <summary>
    /// File group seen as a report. Every property that reads File throws when File is null, except
    /// UniqueId.
    /// </summary>
    public class BoreholeReportModel : IXTADOR.Shared.Services.Files.DataTransferObjects.FileGroup {
        public BoreholeReportModel() {
        }

        /// <summary>
        /// A model for a report read from data rather than listed by the service: its name and
        /// type come from the report, its project and borehole from the borehole record.
        /// </summary>
        public BoreholeReportModel(DefaultDepthReport report, ClientResources.DataTransferObjects.Borehole borehole) {
            ReportName = report.ReportName;
            ReportType = report.ReportType;
            ProjectId = borehole.ProjectId;
            BoreholeId = borehole._id;
            File = new IXTADOR.Shared.Services.Files.DataTransferObjects.File { SensorTitle = report.SensorTitle };
        }

        [JsonIgnore]
        public string UniqueId {
            get {
                // Null-safe, unlike ModifiedDate and AsFileKey, so it can be used before File is
                // set.
                return File?.FileId;
            }
        }

        [JsonIgnore]
        public DateTime ModifiedDate {
            get {
                return File.DateModifiedDateTime;
            }
        }

        [JsonIgnore]
        public IFileKey AsFileKey {
            get {
                return new FileKey(FileGroupIdString, File.FileId, ModifiedDate);
            }
        }

        /// <summary>
        /// Gives the custom setting name for custom intervals. Otherwise it gives the interval in
        /// invariant culture, so that 0.5 never becomes "0,5", or null when no interval is set.
        /// </summary>
        [JsonIgnore]
        public string IntervalTitle {
            get {
                if (!IsCustomInterval) {
                    if (!Interval.HasValue) {
                        return null;
                    }
                    return Interval.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }

                return CustomReportSettingName;
            }
        }

        /// <summary>Name of the report.</summary>
        public string ReportName { get; set; }
        /// <summary>
        /// The ReportName-plus-sensor string used to tell apart reports that share a name across
        /// sensors.
        /// </summary>
        public string ReportSensorName {
            get {
                return ReportName + " - " + File.SensorTitle;
            }
        }
        public int SensorType {
            get {
                return File.SensorId;
            }
        }
        public string SensorTitle {
            get {
                return File.SensorTitle;
            }
        }
        /// <summary>Alias name of the report.</summary>
        public string AliasName { get; set; }
        /// <summary>Description of the report.</summary>
        public string Description { get; set; }
        /// <summary>The Report Type that the given report represents.</summary>
        public ReportType ReportType { get; set; }

        /// <summary>
        /// The camera for which the report was captured
        /// </summary>
        public string CameraId { get; set; }

        /// <summary>Interval for which the report was captured.</summary>
        [JsonConverter(typeof(Services.General.Parsing.NullStringDoubleConverter))]
        public double? Interval { get; set; }
        /// <summary>True when Interval is an elevation step rather than a depth interval.</summary>
        public bool IntervalIsElevation { get; set; }
        /// <summary>File information about the report itself.</summary>
        public IXTADOR.Shared.Services.Files.DataTransferObjects.File File { get; set; }
        /// <summary>Boolean to indicate whether the report can be generated to a csv file.</summary>
        public bool CanBeExported { get; set; }
        /// <summary>For properly implementing the mineral colour piece.</summary>        
        public Legend Legend { get; set; }

        public string CustomReportSettingName { get; set; }

        public bool IsCustomInterval { get; set; }
    }

    public static class BoreholeReportModelExtensions {
        /// <summary>
        /// Same prefix list as ProjectReportProducts.IsZeroNull. Here a null ReportName throws
        /// instead of giving false.
        /// </summary>
        public static bool IsZeroNull(this BoreholeReportModel model) {
            var name = model.ReportName.ToLower();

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

        public static bool IsChipReport(this BoreholeReportModel model) {
            return model.File.isChipReport && model.File.isChipReport;
        }
        public static ReportType GetCorrectReportType(this BoreholeReportModel model) {
            // Names containing "Geozone" are treated as class reports whatever ReportType says.
            // The match is case-sensitive.
            return model.ReportName.Contains("Geozone") ? ReportType.Class : model.ReportType;
        }

        /// <summary>
        /// Packs the key, chip flag, zero-null flag and corrected type into one retrieval request.
        /// </summary>
        public static IReportRetrievalRequest AsRetrievalRequest(this BoreholeReportModel model) {
            return new DefaultRetrievalRequest {
                FileKey = model.AsFileKey,
                IsChipReport = model.IsChipReport(),
                IsZeroNull = model.IsZeroNull(),
                ReportType = model.GetCorrectReportType(),
            };
        }

    }
}
