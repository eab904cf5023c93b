/*
 * Tracks the grouped report interval settings of a project through fetch, create and delete
 * messages. Reduce switches on the message type name, converts the message to its action class and
 * drives one UpdateObject. It calls Start with the activity kind when an operation begins and
 * Failure with the reported error. Success, which takes new groups, is called only when a fetch
 * succeeds; create, partial-failure and delete outcomes call Stop. The same state instance is
 * updated and returned.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ReportManagement.Actions;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement
{
    public class ProjectReportIntervalState
    {
        /// <summary>
        /// Seeded with an empty list through the constructor, unlike the borehole state, which uses
        /// the parameterless constructor.
        /// </summary>
        public UpdateObject<List<GroupedReportIntervalSetting>> GroupedReportIntervalSettings { get; set; } = new UpdateObject<List<GroupedReportIntervalSetting>>(new List<GroupedReportIntervalSetting>());

        /// <summary>
        /// Changes the passed state in place and returns it. Unmatched message types leave it
        /// untouched, and a null state or message throws on first access.
        /// </summary>
        public static ProjectReportIntervalState Reduce(ProjectReportIntervalState state, Message message)
        {
            switch (message.MessageType)
            {
                // Case labels come from nameof, so MessageType must equal the action class's
                // simple name exactly.
                case nameof(FetchGroupedReportIntervalSettingsStarted):
                    FetchGroupedReportIntervalSettingsStarted fetchGroupedReportIntervalSettingsStarted = message.To<FetchGroupedReportIntervalSettingsStarted>();
                    state.GroupedReportIntervalSettings.Start(UpdateActivity.Fetch);

                    break;
                case nameof(FetchGroupedReportIntervalSettingsSuccess):
                    FetchGroupedReportIntervalSettingsSuccess fetchGroupedReportIntervalSettingSuccess = message.To<FetchGroupedReportIntervalSettingsSuccess>();
                    // This is the only case that passes new data to the UpdateObject; every other
                    // case only starts, stops or fails it.
                    state.GroupedReportIntervalSettings.Success(fetchGroupedReportIntervalSettingSuccess.GroupedReportIntervals);

                    break;
                case nameof(FetchGroupedReportIntervalSettingsFailed):
                    FetchGroupedReportIntervalSettingsFailed fetchGroupedReportIntervalSettingsFailed = message.To<FetchGroupedReportIntervalSettingsFailed>();
                    state.GroupedReportIntervalSettings.Failure(fetchGroupedReportIntervalSettingsFailed.Error);

                    break;
                case nameof(CreateReportIntervalForProjectStarted):
                    CreateReportIntervalForProjectStarted createReportIntervalForProjectStarted = message.To<CreateReportIntervalForProjectStarted>();
                    state.GroupedReportIntervalSettings.Start(UpdateActivity.Save);

                    break;
                case nameof(CreateReportIntervalForProjectSuccess):
                    CreateReportIntervalForProjectSuccess createReportIntervalForProjectSuccess = message.To<CreateReportIntervalForProjectSuccess>();
                    // Unlike the borehole reducer, create success calls Stop without any list, so
                    // new groups reach this state only through the fetch-success case.
                    state.GroupedReportIntervalSettings.Stop();

                    break;
                case nameof(CreateReportIntervalForProjectFailure):
                    CreateReportIntervalForProjectFailure createReportIntervalForProjectFailure = message.To<CreateReportIntervalForProjectFailure>();
                    state.GroupedReportIntervalSettings.Failure(createReportIntervalForProjectFailure.Exception);

                    break;
                // A partial failure ends the save with Stop rather than Failure, so no error
                // object is passed to this state for the part that failed.
                case nameof(CreateReportIntervalForPartialFailure):
                    CreateReportIntervalForPartialFailure createReportIntervalForPartialFailure = message.To<CreateReportIntervalForPartialFailure>();
                    state.GroupedReportIntervalSettings.Stop();

                    break;
                case nameof(DeleteReportIntervalForProjectStarted):
                    DeleteReportIntervalForProjectStarted deleteReportIntervalForProjectStarted = message.To<DeleteReportIntervalForProjectStarted>();
                    state.GroupedReportIntervalSettings.Start(UpdateActivity.Delete);

                    break;
                case nameof(DeleteReportIntervalForProjectSuccess):
                    DeleteReportIntervalForProjectSuccess deleteReportIntervalForProjectSuccess = message.To<DeleteReportIntervalForProjectSuccess>();
                    // Delete success likewise only stops the activity; no updated list is passed
                    // here.
                    state.GroupedReportIntervalSettings.Stop();

                    break;
                case nameof(DeleteReportIntervalForProjectFailure):
                    DeleteReportIntervalForProjectFailure deleteReportIntervalForProjectFailure = message.To<DeleteReportIntervalForProjectFailure>();
                    // Create and delete failures pass Exception, while the fetch failure passes
                    // Error.
                    state.GroupedReportIntervalSettings.Failure(deleteReportIntervalForProjectFailure.Exception);

                    break;
            }

            return state;
        }
    }
}
