/*
 * Validation helpers over the wizard context. IsIntervalConfigured decides whether the interval
 * step is complete, using AlreadyExists for static intervals, and IsMetaDataConfigured checks the
 * conflict choice. ToSourceInfo maps an external report collection to a ReportSourceInfo.
 */
using System.Linq;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
    public static class ReportIntervalWizardContextExtension
    {
        /// <summary>
        /// Treats a missing interval as taken, so static-interval configuration fails until a value
        /// is chosen.
        /// </summary>
        public static bool AlreadyExists(this ReportIntervalWizardContext report)
        {
            if(!report.Interval.HasValue)
            {
                return true;
            }

            // A match on any of the three interval fields counts. For example, Interval 2.5 is
            // taken if any model has 2.5 as its primary, secondary or third interval. Matching
            // uses == equality.
            var first = report.ReportIntervalModels.FirstOrDefault(x => x.Interval == report.Interval);
            var sec = report.ReportIntervalModels.FirstOrDefault(x => x.SecondaryInterval == report.Interval);
            var third = report.ReportIntervalModels.FirstOrDefault(x => x.ThirdInterval == report.Interval);
            return first != null || sec != null || third != null;

        }
        /// <summary>
        /// A null Level or IntervalType matches no case and yields false. At project level, every
        /// non-static type needs a selected external report collection. At borehole level,
        /// ImportedReport needs SelectedReport, Lithology needs SelectedLithology, and Default or
        /// CustomInterval are never complete.
        /// </summary>
        public static bool IsIntervalConfigured(this ReportIntervalWizardContext report)
        {
            switch (report.Level)
            {

                case ReportIntervalLevel.Project:
                    switch (report.IntervalType)
                    {
                        case IntervalConfigurationType.StaticInterval: return !AlreadyExists(report);
                        case IntervalConfigurationType.Default:
                        case IntervalConfigurationType.CustomInterval:
                        case IntervalConfigurationType.ImportedReport:
                        case IntervalConfigurationType.Lithology:
                            return report.SelectedExternalReport != null;
                    }

                    return false;
                case ReportIntervalLevel.Borehole:
                    switch (report.IntervalType)
                    {
                        case IntervalConfigurationType.StaticInterval:
                            return !AlreadyExists(report);
                        case IntervalConfigurationType.ImportedReport:
                            return report.SelectedReport != null;
                        case IntervalConfigurationType.Lithology:
                            return report.SelectedLithology != null;
                        default:
                            return false;
                    }

                default: 
                    return false;
            }
        }

        public static bool IsMetaDataConfigured(this ReportIntervalWizardContext result)
        {

            // Only a project-level wizard with None is rejected; borehole level always passes.
            if (result.Level == ReportIntervalLevel.Project && result.ConflictResolution == ConflictResolutionStrategy.None)
            {
                return false;
            }

            return true;
        }
        public static ReportSourceInfo ToSourceInfo(this IXTADOR.Shared.Services.BoreholeMetadataService.ExternalReportCollection externalReport)
        {
            // A null collection gives a null result.
            if (externalReport == null)
            {
                return null;
            }
            return new ReportSourceInfo
            {
                FileTypeId = externalReport.FileTypeId,
                ReportName = externalReport.DisplayName,
                ReportType = externalReport.ReportType,
                IsPrivate = externalReport.IsPrivate
            };
        }
    }
}
