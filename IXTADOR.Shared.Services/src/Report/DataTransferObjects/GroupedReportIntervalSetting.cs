using System.Collections.Generic;

namespace IXTADOR.Shared.Services.Report.DataTransferObjects
{
    /// <summary>
    /// Enhances a given report interval setting with additional display
    /// information.
    /// </summary>
    public class GroupedReportIntervalSetting {
       
        /// <summary>
        /// Name of the interval settings.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// List of boreholes to which this interval setting applies.
        /// </summary>
        /// <value>The borehole identifiers.</value>
        public List<string> BoreholeIds { get; set; }
        /// <summary>The identifier of the project on to which the interval setting connects.</summary>
        public string ProjectId { get; set; }
        /// <summary> Persists a description associated with the given request.</summary>
        public string Description { get; set; }
        
        /// <summary>Specific items to which the given request for the interval setting applies.</summary>
        public List<SpecificIntervalModel> ApplyToSpecificReports { get; set; }

        /// <summary>
        /// Holds information about the source of the generated products.  This 
        /// will be used to double check and prevent intervals from being applied.
        /// to the incorrect data.
        /// </summary>
        public ReportSourceInfo SourceInfo { get; set; }

        /// <summary>
        /// The intervals to applied for the given products.
        /// </summary>
        /// <value>The interval.</value>
        public double? Interval { get; set; }

        /// <summary>
        /// Represents which version of the interval setting is being applied.
        /// </summary>
        public double? Version { get; set; }

        /// <summary>List of tags associated with the given request.</summary>
        public List<string> Tags { get; set; }
    }
}
