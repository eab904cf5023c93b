/*
 * Holds the reports state and updates it through a reducer that switches on message type names.
 * Reduce changes the passed state in place and returns that same instance, and most cases also
 * stamp ChangedDate. Download statuses are keyed by file id and are driven by started and
 * completed messages that carry a DownloadReportJob. Imported reports are kept as a list with no
 * duplicate ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.Parsing;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class ReportsState : INetworkState 
    {
        public IEnumerable<ReportCategory> Categories { get; set; }

        /// <summary>
        /// Parses productTypeId as an integer file type id and returns the first report, in
        /// category order, whose smallest interval has a file group of that type. It returns null
        /// when Categories is unset, the id is not an integer, or nothing matches. For example,
        /// "12" returns a report whose smallest interval holds a file with FileTypeId 12.
        /// </summary>
        public BoreholeReportType GetReportByProductTypeId(string productTypeId)
        {
            int fileTypeId;

            if (Categories == null) return null;

            if (!int.TryParse(productTypeId, out fileTypeId)) return null;

            foreach (var reportCategory in Categories.Where(x => x.Reports != null))
            {
                // Reports with null Intervals are filtered out before SmallestInterval is read,
                // and reports whose smallest interval has no file groups are skipped too.
                foreach (var boreholeReports in
                     reportCategory.Reports.Where(x => x.Intervals != null &&
                                                       x.SmallestInterval.ReportFileGroups != null))
                {
                    if (boreholeReports.SmallestInterval.ReportFileGroups.Any(
                        x => x.File.FileTypeId == fileTypeId))
                    {
                        return boreholeReports;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Keyed by FileKey.FileId of each download job.
        /// </summary>
        public Dictionary<string, ReportFileStatus> DownloadStatuses { get; set; } =
            new Dictionary<string, ReportFileStatus>();

        public string ErrorMessage { get; set; }
        public bool IsFetching { get; set; }
        public DateTime? LastUpdated { get; set; }

        /// <summary>
        /// Imported reports, ChangedDate and the settings selection are left out of JSON.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ImportedReport> ImportedReports { get; set; } = Enumerable.Empty<ImportedReport>();

        [JsonIgnore] public DateTime? ChangedDate { get; set; }

        [JsonIgnore]
        public UpdateObject<IBoreholeItem> ShowReportSettings { get; } = new UpdateObject<IBoreholeItem>();

        /// <summary>
        /// Message types not listed below leave the state unchanged. Each payload is read with
        /// To&lt;T&gt; after its type name matches.
        /// </summary>
        public static ReportsState Reduce(ReportsState state, Message message)
        {
            switch (message.MessageType)
            {
                case nameof(FetchBoreholeReportsStarted):
                    state.IsFetching = true;
                    state.ErrorMessage = null;
                    state.ChangedDate = DateTime.Now;
                    break;

                case nameof(FetchBoreholeReportsSuccess):
                    var success = message.To<FetchBoreholeReportsSuccess>();
                    state.IsFetching = false;
                    state.ErrorMessage = null;
                    state.Categories = success.Products.ReportCategories;
                    state.LastUpdated = success.AtTime;
                    state.ChangedDate = DateTime.Now;

                    break;

                case nameof(FetchBoreholeReportsFailed):
                    var fetchAllBoreholeReportsFailed = message.To<FetchBoreholeReportsFailed>();
                    state.IsFetching = false;
                    state.ErrorMessage = fetchAllBoreholeReportsFailed.Exception.NiceMessage();
                    state.ChangedDate = DateTime.Now;
                    break;

                case nameof(DownloadReportStarted):
                    var started = message.To<DownloadReportStarted>().Job as DownloadReportJob;
                    // A job of another type is ignored, and the state is returned without a
                    // ChangedDate stamp.
                    if (started == null) return state;
                    var key = started.FileKey.FileId;

                    // The setter allows null, so the dictionary is recreated before the key
                    // lookup.
                    if (state.DownloadStatuses == null) state.DownloadStatuses = new Dictionary<string, ReportFileStatus>();

                    if (!state.DownloadStatuses.ContainsKey(key))
                        state.DownloadStatuses[key] = new ReportFileStatus();

                    // ReportFileStatus is a struct, so the entry is read as a copy, changed, then
                    // written back. Without the write-back, the changes would be lost.
                    var downloadStarted = state.DownloadStatuses[key];
                    downloadStarted.Downloading = true;
                    // Clearing Exception also clears ErrorMessage when a download is retried.
                    downloadStarted.Exception = null;
                    state.DownloadStatuses[key] = downloadStarted;
                    state.ChangedDate = DateTime.Now;
                    break;

                case nameof(DownloadReportCompleted):
                    var completed = message.To<DownloadReportCompleted>().Job as DownloadReportJob;
                    if (completed == null) return state;

                    var completionKey = completed.FileKey.FileId;
                    if (state.DownloadStatuses == null) state.DownloadStatuses = new Dictionary<string, ReportFileStatus>();
                    if (!state.DownloadStatuses?.ContainsKey(completionKey) ?? true)
                        state.DownloadStatuses[completionKey] = new ReportFileStatus();

                    var downloadCompleted = state.DownloadStatuses[completionKey];
                    // A failure only records the exception and keeps the earlier Downloaded and
                    // LastUpdated values. A success stamps LastUpdated with the file key's
                    // modified date.
                    if (completed.Exception != null)
                    {
                        downloadCompleted.Downloading = false;
                        downloadCompleted.Exception = completed.Exception;
                    }
                    else
                    {
                        downloadCompleted.Downloading = false;
                        downloadCompleted.LastUpdated = completed.FileKey.DateModified;
                        downloadCompleted.Downloaded = true;
                    }

                    state.DownloadStatuses[completionKey] = downloadCompleted;
                    state.ChangedDate = DateTime.Now;
                    break;

                case nameof(AddImportedReport):
                    var newReport = message.To<AddImportedReport>().ImportedReport;
                    // The list is copied and replaced only when no report shares the new id, so a
                    // repeated add keeps the original entry.
                    var reportsToSave = state.ImportedReports.ToList();
                    if (!reportsToSave.Any(x => x.Id == newReport.Id))
                    {
                        reportsToSave.Add(newReport);
                        state.ImportedReports = reportsToSave;
                    }
                    state.ChangedDate = DateTime.Now;
                    break;

                case nameof(ImportedReportDeleted):
                    var deletedReport = message.To<ImportedReportDeleted>().ImportedReport;
                    var reportsToRemove = state.ImportedReports.ToList();
                    // Every report with the matching id is removed. An unknown id leaves the
                    // contents unchanged but still replaces the list.
                    reportsToRemove = reportsToRemove.Where(x => x.Id != deletedReport.Id).ToList();
                    state.ImportedReports = reportsToRemove;
                    state.ChangedDate = DateTime.Now;
                    break;

                case nameof(ShowReportSettingsMessage):
                    var showReportSettings = message.To<ShowReportSettingsMessage>();
                    // Neither settings case stamps ChangedDate.
                    state.ShowReportSettings.Success(showReportSettings.ViewModel);
                    break;

                case nameof(CloseReportSettingsMessage):
                    var closeSettings = message.To<CloseReportSettingsMessage>();
                    // Settings are cleared only when the close message names the item currently
                    // shown, so a close for a different item has no effect.
                    if (state.ShowReportSettings.Object == closeSettings.ViewModel)
                    {
                        state.ShowReportSettings.Success((Cachable<IBoreholeItem>)null);
                    }
                    break;

            }

            return state;
        }
    }

    /// <summary>
    /// Per-file download status. Exception and Downloading are not serialized, so JSON holds only
    /// Downloaded, LastUpdated and the ErrorMessage derived from Exception.
    /// </summary>
    public struct ReportFileStatus
    {
        [JsonIgnore] public Exception Exception { get; set; }

        public string ErrorMessage => Exception?.Message;
        public bool Downloaded { get; set; }

        /// <summary>
        /// Written as Unix time by the converter.
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime LastUpdated { get; set; }

        [JsonIgnore] public bool Downloading { get; set; }
    }
}
