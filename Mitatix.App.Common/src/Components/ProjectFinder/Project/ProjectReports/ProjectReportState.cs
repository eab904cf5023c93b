using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectReports
{
    /// <summary>
    /// Per-report sharing status; ChangedDate defaults to the time of construction.
    /// </summary>
    public class ExternalReportShareStatus
    {
        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets the changed date.
        /// </summary>
        public DateTime ChangedDate { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// ProductDictionary has no initializer, so it is null until assigned.
    /// </summary>
    public class ProjectReportStatus : INetworkState
    {
        /// <summary>
        /// Gets or sets the status dictionary. Key is the report ID.
        /// </summary>
        public Dictionary<string, ProjectReportProducts> ProductDictionary { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is fetching.
        /// </summary>
        public bool IsFetching { get; set; }

        /// <summary>
        /// Gets or sets the last updated date.
        /// </summary>
        public DateTime? LastUpdated { get; set; }
    }
}
