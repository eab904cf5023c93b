using System.Linq;

namespace IXTADOR.Shared.Services.Report.DataTransferObjects {
    /// <summary>
    /// Model representing the availability of the various reports.  Necessary to create
    /// seperate model rather than rehydrat the file group model because of the lazy computing
    /// nature of the availability.  Requires entire server to be queried to provide necessary
    /// information about the File Groups and details about the files themselves.
    /// </summary>
    public class ReportAvailabilityModel : ISensorTitle {
        /// <summary>
        /// Both _id and BoreholeId read and write this single field, so the stored document id is
        /// the borehole id.
        /// </summary>
        private string _boreholeId;
        public string _id {
            get { return _boreholeId; }
            set { _boreholeId = value; }
        }

        public string BoreholeId {
            get { return _boreholeId; }
            set { _boreholeId = value; }
        }

        public double? Interval { get; set; }
        public string FileTypeId { get; set; }
        public string ReportName { get; set; }
        public int SensorId { get; set; }
        public int? LineCount { get; set; }
        public Sensor Sensor {
            // A cast from the raw id, so values outside the enum pass through unchecked.
            get { return (Sensor)this.SensorId; }
        }

        public string SensorTitle {
            get { return this.Sensor.GetName(); }
        }

        public string CustomReportSettingName { get; set; }

        /// <summary>
        /// A custom setting name wins. Otherwise the interval is given in invariant culture, or
        /// "N/A" when there is none.
        /// </summary>
        public string IntervalName {
            get {
                if (this.CustomReportSettingName != null) {
                    return this.CustomReportSettingName;
                }

                //This will get the appropriate standard interval name
                return this.Interval != null
                    ? this.Interval.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? ""
                    : "N/A";
            }
        }
    }

    /// <summary>
    /// Boomkeeping extensions class for the mundane operations that must be done on the
    /// ReportAvailabilityModel.
    /// </summary>
    public static class ReportAvailabilityModelExtensions {

        /// <summary>
        /// Obtains a key by which similar records from other borehole reports can be matched.
        /// </summary>
        /// <returns>The key.</returns>
        /// <param name="model">Model.</param>
        public static string GetKey(this ReportAvailabilityModel model) {
            // The key joins name, sensor and interval name, as in "Report_2_0.5". Names that
            // contain underscores could make two keys the same.
            return string.Format("{0}_{1}_{2}",model.ReportName, model.SensorId, model.IntervalName);
        }
    }
}
