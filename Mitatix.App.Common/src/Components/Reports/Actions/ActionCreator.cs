/*
 * Builds the messages that the masking report screen dispatches. Both report actions resolve
 * IUserMaskingReportReadModel from the MvvmCross container on every call, so it must be registered
 * before either factory runs.
 */
using System;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.ImageMaskProduct.Report;
using Mitatix.App.Common.Components.Reports.Messages;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.Reports.Actions
{
    public static class ActionCreator
    {
        /// <summary>
        /// The read model is resolved here rather than inside the action, so the action gets its
        /// dependency through its constructor.
        /// </summary>
        public static Message GetUserMaskingReport()
        {
            return new GetUserMaskingReport(Mvx.Resolve<IUserMaskingReportReadModel>());
        }

        public static Message EmailMaskingReport(DateTime from, DateTime to)
        {
            return new EmailMaskingReport(Mvx.Resolve<IUserMaskingReportReadModel>(), from, to);
        }

        public static Message ClearEmailMaskingReport()
        {
            return new ClearEmailMaskingReport();
        }
    }
}
