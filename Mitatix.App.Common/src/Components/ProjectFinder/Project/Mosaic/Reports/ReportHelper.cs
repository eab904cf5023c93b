using System;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Services;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    /// <summary>
    /// Finds the stored report behind a saved generated report: an RGB plot keeps the id of the
    /// imported report that holds its set data.
    /// </summary>
    public static class ReportHelper
    {
        /// <summary>
        /// The project's imported report with the given id, and, when its data is not on disk,
        /// the key of its file in the borehole's group so it can be fetched. Both are null when
        /// the project holds no such report.
        /// </summary>
        public static Task<(ImportedReport, IFileKey)> LoadReport(IMvxFileStore fileStore, AppState state, string projectId, string reportId)
        {
            var report = state.GetProject(projectId)?.ImportedReportsByGroup.Values
                .SelectMany(x => x)
                .FirstOrDefault(x => x.Id == reportId);

            if (report == null)
            {
                return Task.FromResult<(ImportedReport, IFileKey)>((null, null));
            }

            var fileKey = fileStore.Exists(report.Path) ? null : new FileKey(report.BoreholeId, report.Id, DateTime.MinValue);
            return Task.FromResult<(ImportedReport, IFileKey)>((report, fileKey));
        }

        /// <summary>
        /// Offline the report service cannot be asked again, so a saved entry whose set-data file
        /// is not on disk has its path cleared and the imported report's own file is read instead.
        /// </summary>
        public static Task UpdateResultIfOffline(ThreeBandReportWizardContext result, IMvxFileStore fileStore, AppState state)
        {
            if (!Mvx.Resolve<IConnectivityWatcher>().IsOnline && result.SetDataPath != null && !fileStore.Exists(result.SetDataPath))
            {
                result.SetDataPath = null;
            }

            return Task.CompletedTask;
        }
    }
}
