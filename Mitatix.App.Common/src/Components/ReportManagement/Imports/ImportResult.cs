/*
 * Summarises an import run: the core logs grouped by key, the rows that failed, and text messages
 * built from these counts.
 */
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
	public class ImportResult
	{
		public Dictionary<string, Components.ProjectFinder.Project.Mosaic.Reports.Lithology.Logging.CoreLogState> CoreLogDictionary { get; set; } = new Dictionary<string, Components.ProjectFinder.Project.Mosaic.Reports.Lithology.Logging.CoreLogState>();

		public List<String> Failures { get; set; } = new List<string>();

		public string Status { get; set; }

		/// <summary>
		/// The confirm option is shown only when at least one core log entry exists.
		/// </summary>
		public bool ShowConfirm => ReportCount > 0;

		public string Name { get; set; }

		public int Count { get; set; }

		public int ReportCount => CoreLogDictionary.Count;

		public int FailCount => Failures.Count;

		/// <summary>
		/// Uses the Count that was assigned, not ReportCount. For example, Count 12 gives "12 rows
		/// will be imported."
		/// </summary>
		public string RowsImported => $"{Count} rows will be imported.";

		public string RowsFailed => $"{FailCount} rows failed validation and will not be imported.";

		public Action<bool> OnDone { get; internal set; }
	}
}
