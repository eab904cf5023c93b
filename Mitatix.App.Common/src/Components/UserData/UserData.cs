/*
 * Per-user record saved and reloaded by UserDataMiddleware. It holds report-related messages as
 * they were dispatched, so they can be dispatched again later.
 */
using Mitatix.App.Common.Components.ReportManagement.Actions;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.UserData
{
    public class UserData
    {
        public List<AddImportedReport> ImportedReports { get; set; }

        public List<AddReportsToExternalReportCollection> ExternalReportsCollections { get; set; }

        public List<ExternalReportCollectionRenamedMessage> RenameExternalReportCollection { get; set; }
    }
}
