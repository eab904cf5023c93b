using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.General.DataTransferObjects;
using IXTADOR.Shared.Services.General.Security;

namespace IXTADOR.Shared.Services.Report.DataTransferObjects
{
    /// <summary>
    /// Metadata describing the interval setting for a given
    /// report or multiple reports.
    /// </summary>
    public class ReportIntervalSettingDto {
        /// <summary>
        /// Allow creation via a default constructor for
        /// deserialisation.
        /// </summary>
        public ReportIntervalSettingDto ()
		{
			
		}

		/// <summary>
		/// Identifier by which the report can be later
		/// retrieved.
		/// </summary>
		/// <value>
		/// A GUID identifying the report.
		/// </value>
		public string _id { get; set; }

        /// <summary>
        /// Identifier of the project to which a given
        /// report belongs.
        /// </summary>
        /// <returns>
        /// The project identifier.
        /// </returns>
        /// <value>
        /// The identifier for the CORE project.
        /// </value>
        public string ProjectId { get; set; }
				
        /// <summary>
        /// Identifier for the borehole to which a different
        /// report belongs.
        /// </summary>
        /// <returns>
        /// The borehole identifier.
        /// </returns>
        /// <value>
        /// The clientId for the borehole.
        /// </value>
        public string BoreholeId { get; set; }
				
        /// <summary>
        /// The standard interval that should apply to a
        /// given report generation request.
        /// </summary>
        /// <value>
        /// The interval.
        /// </value>
        public double? Interval { get; set; } // we do not want to set a default value because the absence of an interval can mean something for the way the report are generated.

        /// <summary>
        /// A second standard interval of the same setting; null when there is none.
        /// </summary>
        public double? SecondaryInterval { get; set; }

        /// <summary>
        /// A third standard interval of the same setting; null when there is none.
        /// </summary>
        public double? ThirdInterval { get; set; }
        				
        /// <summary>
        /// Specific interval settings that apply to the
        /// given borehole.
        /// </summary>
        /// <value>
        /// An enumerable of the intervals.
        /// </value>
        public List<SpecificIntervalModel> SpecificIntervals { get; set; }
				
        /// <summary>
        /// Name used to identify an interval setting report.
        /// </summary>
        public string Name { get; set; }
		
		/// <summary>
		/// Description of the purpose of a given interval setting report.
		/// </summary>
		/// <value>
		/// The string representation of the document.
		/// </value>
		public string Description { get; set; }
				
        /// <summary>
        /// The date which the document was last updated
        /// </summary>
        /// <value>
        /// A timestamp.
        /// </value>
        public long DateModified { get; set; }
				
        /// <summary>
        /// Gets or sets the user ID information for the user who modified this document.
        /// Collection is not reported if the Document is created on behalf of the system or
        /// there is no ID information known for the user.
        /// </summary>
        /// <value>
		/// UserInfo.
		/// </value>
		public UserInfo ModifiedBy { get; set; }
				
        /// <summary>
        /// Timestamp for the time at which the document was created in the database. Not applicable
        /// for documents with no true creation (e.g. views).
        /// </summary>
        /// <value>
		/// Timestamp for created. 
		/// </value>
		public long? Created { get; set; }
				
        /// <summary>
        /// Gets or sets the user ID information for the user who first modified this document.
        /// Collection is not reported if the Document is created on behalf of the system or
        /// there is no ID information known for the user.
        /// </summary>
        /// <value>
        /// The user information.
        /// </value>
        public UserInfo CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the external report collection.
        /// </summary>
        /// <value>
        /// The external report collection.
        /// </value>
        public ExternalReportCollection ExternalReport { get; set; }

        /// <summary>
        /// Gets or sets the resolution strategy of multiple conflicting intervals at specific reports.
        /// </summary>
        /// <value>
        /// The resolution strategy.
        /// </value>
        public ConflictResolutionStrategy IntervalHandling { get; set; }

        /// <summary>
        /// Gets or sets the reports to which this interval setting should be applied.
        /// </summary>
        /// <value>
        /// The reports to which this interval setting should be applied.
        /// </value>
        public List<ReportTypeAssociation> ApplyToSpecificReports { get; set; }

        /// <summary>
        /// Gets or sets the source information for a given report.
        /// </summary>
        /// <value>
        /// The source information.
        /// </value>
        public ReportSourceInfo SourceInfo { get; set; }

        /// <summary>
        /// Gets or sets the version of a given interval setting.  This
        /// is used to increase the reported version number on
        /// the front end.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Free text stored with the setting and not read by any code here.
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// Gets or sets the tags for this report.
        /// </summary>
        public List<string> Tags { get; set; }

        /// <summary>
        /// Access control data for this setting document.
        /// </summary>
        public AccessControlledItem AccessControlInfo { get; set; }
    }

    /// <summary>
    /// Stores the general information for the generation of the report
    /// associated with the given interval settings.
    /// </summary>
    public class ReportSourceInfo {

        /// <summary>
        /// Identifies the report using the CORE report description format.
        /// </summary>
        public string FileTypeId { get; set; }

        /// <summary>
        /// Identifies the report by its name in the CORE alone.
        /// </summary>
        public string ReportName { get; set; }

        /// <summary>
        /// Identifies the report using the general report naming
        /// convention provided by the standard reports.
        /// </summary>
        public ReportType ReportType { get; set; }

        /// <summary>
        /// Identifies whether the report is visible in the client user interface.
        /// Does not affect the usage of the report for interval implementation.
        /// </summary>
        public bool IsPrivate { get; set; }
    }

    /// <summary>
    /// One explicit depth range with From and To. The two are not checked against each other.
    /// </summary>
    public class SpecificIntervalModel {

		public double From { get; set; }
        public double To { get; set; }
    }

    /// <summary>
    /// Links a setting to one report by file type id and name.
    /// </summary>
    public class ReportTypeAssociation : IReportTypeAssociation {
        public int ReportFileTypeId { get; set; }
        public string ReportName { get; set; }
    }
}
