/*
 * Builds report-interval messages for callers that hold only ids and wizard data. Each method
 * resolves the message's service dependencies from the MvvmCross container with Mvx.Resolve at
 * call time and hands them to the message constructor. Because resolution happens on every call,
 * the interfaces must already be registered when a method runs, and each call gets whatever
 * instance the container's registration yields.
 */
using MvvmCross.Platform;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ReportManagement.Actions;
using Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard;
using Mitatix.App.Common.Redux;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Components.ReportManagement.Messages
{
    public static class ActionCreator
    {
        /// <summary>
        /// Resolves three services (the write model, the depth report retriever and the file store)
        /// because CreateReportInterval takes all of them along with the wizard context.
        /// </summary>
        public static Message CreateReportInterval(string projectId, string boreholeId, ReportIntervalWizardContext reportInterval)
        {
            var reportIntervalWriteModel = Mvx.Resolve<IReportIntervalWriteModel>();
            var depthReportRetriever = Mvx.Resolve<IDepthReportRetriever>();
            var fileStore = Mvx.Resolve<IMvxFileStore>();
            return new CreateReportInterval(projectId, boreholeId, reportInterval, reportIntervalWriteModel, depthReportRetriever, fileStore);
        }


        public static Message FetchReportIntervals(string projectId, string boreholeId, bool force = false)
        {
            var reportIntervalReadModel = Mvx.Resolve<IReportIntervalReadModel>();
            return new FetchReportIntervals(reportIntervalReadModel, projectId, boreholeId, force);
        }

        public static Message DeleteReportInterval(ReportIntervalSettingDto reportInterval)
        {
            var reportIntervalWriteModel = Mvx.Resolve<IReportIntervalWriteModel>();
            return new DeleteReportInterval(reportIntervalWriteModel, reportInterval);
        }

        public static Message FetchGroupedReportIntervalSettings(string projectId, bool force = false)
        {
            var reportIntervalReadModel = Mvx.Resolve<IReportIntervalReadModel>();
            return new FetchGroupedReportIntervalSettings(reportIntervalReadModel, projectId, force);
        }
    }
}
