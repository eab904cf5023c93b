/*
 * Lets a details list component expose its available reports as availability models.
 */
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public interface IReportComponent
    {
        IEnumerable<ReportAvailabilityModel> AvailableReports { get; }
    }
}
