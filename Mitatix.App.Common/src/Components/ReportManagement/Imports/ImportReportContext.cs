/*
 * Carries the state that the import wizard steps pass along, from the raw file through column and
 * borehole choices to report settings. The report type, name and description are read through
 * ExternalReportCollection, so replacing that object changes all three values. Column choices are
 * pairs where Item1 is the column index used with CsvParser and Item2 is the heading text written
 * into the preview data. Properties with internal setters can be assigned only inside this
 * assembly.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
	public class ImportReportContext
	{
		/// <summary>
		/// If ExternalReportCollection is set to null, this read and the two below it throw.
		/// </summary>
		public ReportType ReportType => ExternalReportCollection.ReportType;

		public string ReportName => ExternalReportCollection.DisplayName;

		public string ReportDescription
		{
			get
			{
				return ExternalReportCollection.Description;
			}
			set
			{
				ExternalReportCollection.Description = value;
			}
		}

		public string FileData { get; set; }

		public CsvParser CsvParser { get; set; }

		/// <summary>
		/// This column is used only when UseSingleDepthColumn is true; otherwise the preview reads
		/// the from and end columns.
		/// </summary>
		public Tuple<int, string> SelectedDepthColumn { get; set; }

		public Tuple<int, string> SelectedFromDepthColumn { get; set; }

		public Tuple<int, string> SelectedEndDepthColumn { get; set; }

		public bool UseSingleDepthColumn { get; set; }

		public bool UseTwoDepthColumn { get; set; }

        public PotentialDataColumn ShortCodeColumn { get; set; }

        public PotentialDataColumn NameColumn { get; set; }

        public PotentialDataColumn DescriptionColumn { get; set; }

        public IDepthColumnWriter DepthColumnWriter { get; set; }

		/// <summary>
		/// When this is null, the preview treats every row as belonging to the borehole being
		/// previewed.
		/// </summary>
		public Tuple<int, string> BoreholeColumn { get; internal set; }

		public bool HasDataErrors { get; internal set; }

		public Exception Exception { get; internal set; }

		public bool? CanShareReports { get; internal set; }

		public ExternalReportCollection ExternalReportCollection { get; set; } = new ExternalReportCollection();

		public List<PotentialDataColumn> DataColumns { get; set; } = new List<PotentialDataColumn>();

		/// <summary>
		/// Starts as true; the core log step copies this value in and writes it back.
		/// </summary>
		public bool AutoMerge { get; set; } = true;
        public List<BoreholeInfo> Boreholes { get; set; } = new List<BoreholeInfo>();

        public virtual string ProjectId { get; internal set; }

		public string BoreholeId { get; internal set; }

		public string ClientId { get; internal set; }

		public ConflictResolutionOption ConflictResolution { get; set; }

		public StoredReportAccessOption StoredReportAccess { get; set; }
	}
}
