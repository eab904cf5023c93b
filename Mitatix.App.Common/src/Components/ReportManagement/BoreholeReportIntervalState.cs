/*
 * Keeps the report interval settings of one borehole and updates them from fetch, create and
 * delete messages. Reduce reads the message type, converts the message to its matching action
 * class, and forwards the outcome to the single UpdateObject. It calls Start with the activity
 * kind when work begins, Success with the returned list, or Failure with the reported error. The
 * state object is changed in place and then returned.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Components.ReportManagement.Actions;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace Mitatix.App.Common.Components.ReportManagement
{
    public class BoreholeReportIntervalState
    {
        /// <summary>
        /// Created with the parameterless UpdateObject constructor, while the project state seeds
        /// an empty list. The public setter lets other code replace the whole object, bypassing
        /// Reduce.
        /// </summary>
        public UpdateObject<List<ReportIntervalSettingDto>> ReportIntervalSettings { get; set; } = new UpdateObject<List<ReportIntervalSettingDto>>();

        /// <summary>
        /// Mutates and returns the same instance rather than building a new one, so callers holding
        /// the old reference see the change. A null state or message throws on first access.
        /// Message types not listed fall through the switch and leave the state unchanged.
        /// </summary>
        public static BoreholeReportIntervalState Reduce(BoreholeReportIntervalState state, Message message)
        {
            // Each case label is the simple class name produced by nameof, so MessageType must
            // match it exactly. Renaming an action class changes the string it is matched against.
            switch (message.MessageType)
            {
                case nameof(FetchReportIntervalsStarted):
                    FetchReportIntervalsStarted fetchReportIntervalsStarted = message.To<FetchReportIntervalsStarted>();

                    // Fetch, create and delete all share one UpdateObject, so the activity passed
                    // here (Fetch, Save or Delete) is what tells the three operations apart.
                    state.ReportIntervalSettings.Start(UpdateActivity.Fetch);

                    break;
                case nameof(FetchReportIntervalsSuccess):
                    FetchReportIntervalsSuccess fetchReportIntervalsSuccess = message.To<FetchReportIntervalsSuccess>();

                    state.ReportIntervalSettings.Success(fetchReportIntervalsSuccess.ReportIntervals);

                    break;
                case nameof(FetchReportIntervalsFailed):
                    FetchReportIntervalsFailed fetchReportIntervalsFailed = message.To<FetchReportIntervalsFailed>();

                    // Fetch failures carry their error in Error, while create and delete failures
                    // use Exception; both go to the same Failure call.
                    state.ReportIntervalSettings.Failure(fetchReportIntervalsFailed.Error);

                    break;
                case nameof(CreateReportIntervalForBoreholeStarted):
                    CreateReportIntervalForBoreholeStarted createReportIntervalForBoreholeStarted = message.To<CreateReportIntervalForBoreholeStarted>();

                    state.ReportIntervalSettings.Start(UpdateActivity.Save);

                    break;
                case nameof(CreateReportIntervalForBoreholeSuccess):
                    CreateReportIntervalForBoreholeSuccess createReportIntervalForBoreholeSuccess = message.To<CreateReportIntervalForBoreholeSuccess>();

                    // Create and delete successes carry a full interval list that is handed to
                    // Success just like a fetch result. The list after a save or delete therefore
                    // comes from the message, not from editing the previous one.
                    state.ReportIntervalSettings.Success(createReportIntervalForBoreholeSuccess.Intervals);

                    break;
                case nameof(CreateReportIntervalForBoreholeFailure):
                    CreateReportIntervalForBoreholeFailure createReportIntervalForBoreholeFailure = message.To<CreateReportIntervalForBoreholeFailure>();

                    state.ReportIntervalSettings.Failure(createReportIntervalForBoreholeFailure.Exception);

                    break;
                case nameof(DeleteReportIntervalForBoreholeStarted):
                    DeleteReportIntervalForBoreholeStarted deleteReportIntervalForBoreholeStarted = message.To<DeleteReportIntervalForBoreholeStarted>();

                    state.ReportIntervalSettings.Start(UpdateActivity.Delete);

                    break;
                case nameof(DeleteReportIntervalForBoreholeSuccess):
                    DeleteReportIntervalForBoreholeSuccess deleteReportIntervalForBoreholeSuccess = message.To<DeleteReportIntervalForBoreholeSuccess>();
                    state.ReportIntervalSettings.Success(deleteReportIntervalForBoreholeSuccess.Intervals);

                    break;
                case nameof(DeleteReportIntervalForBoreholeFailure):
                    DeleteReportIntervalForBoreholeFailure deleteReportIntervalForBoreholeFailure = message.To<DeleteReportIntervalForBoreholeFailure>();
                    state.ReportIntervalSettings.Failure(deleteReportIntervalForBoreholeFailure.Exception);

                    break;
            }

            return state;
        }
    }
}
