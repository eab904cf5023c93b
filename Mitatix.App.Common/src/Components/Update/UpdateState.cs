/*
 * Holds the update slice of the app state and its reducer. Reduce changes the given instance in
 * place and returns it: fetch messages fill UpdateAvailable, apply messages fill ApplyUpdate, and
 * the debug messages write the same fields directly. ShowLaunchUpdateCount resets to 3 on a
 * successful apply, counts down on each status request, and feeds IsFirstLaunchAfterUpdate. The
 * two UpdateObject properties are JsonIgnore, so Json.NET skips them, while the counter and
 * NextUpdateTime remain serializable.
 */
using System;
using Mitatix.App.Common.Components.Update.Actions;
using Mitatix.App.Common.Components.Update.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.Update
{
    public class UpdateState
    {
        /// <summary>
        /// Get-only with initializers, so each new UpdateState, including a deserialized one,
        /// starts with empty objects.
        /// </summary>
        [JsonIgnore] public UpdateObject<AppUpdateStatus> UpdateAvailable { get; } = new UpdateObject<AppUpdateStatus>(null);
        [JsonIgnore] public UpdateObject<string> ApplyUpdate { get; } = new UpdateObject<string>(null);
        public const int SHOW_LAUNCH_UPDATE_COUNT = 3;
        public int? ShowLaunchUpdateCount { get; set; }
        /// <summary>
        /// A lifted comparison, so the result is never null: a count of 3 gives true, while 0 or
        /// null give false.
        /// </summary>
        public bool? IsFirstLaunchAfterUpdate => ShowLaunchUpdateCount > 0;
        public DateTimeOffset? NextUpdateTime { get; set; }

        public static UpdateState Reduce(UpdateState state, Message message)
        {
            switch (message.MessageType)
            {
                case FetchAppUpdateStatusSuccess.Type:
                    var success = message.To<FetchAppUpdateStatusSuccess>();
                    var appUpdateStatus = new AppUpdateStatus()
                    {
                        UpdateAvailable = success.IsUpdateAvailable,
                        ReleaseNotes = success.ReleaseNotes,
                    };
                    state.UpdateAvailable.Success(appUpdateStatus);
                    break;
                case FetchAppUpdateStatusError.Type:
                    var fail = message.To<FetchAppUpdateStatusError>();
                    state.UpdateAvailable.Failure(fail.Exception);
                    break;
                case FetchAppUpdateStatusStarted.Type:
                    state.UpdateAvailable.Start(UpdateActivity.Fetch);
                    break;
                case SetNextUpdateTimeMessage.Type:
                    var time = message.To<SetNextUpdateTimeMessage>();
                    state.NextUpdateTime = time.NextUpdateTime;
                    break;
                // A real apply start and its debug counterpart take the same path and mark
                // ApplyUpdate busy.
                case AppyAppUpdateStarted.Type:
                case SetUpdateDownloadingDebugTestMessage.Type:
                    state.ApplyUpdate.Start(UpdateActivity.Fetch);
                    break;
                case SetUpdateAvailableDebugTestMessage.Type:
                    state.UpdateAvailable.Success(new AppUpdateStatus { UpdateAvailable = true });
                    break;
                case SetUpdateDownloadSuccessDebugTestMessage.Type:
                    state.ApplyUpdate.Success("debug");
                    break;
                case SetUpdateDownloadErrorDebugTestMessage.Type:
                    state.ApplyUpdate.Failure(message.To<SetUpdateDownloadErrorDebugTestMessage>().Exception);
                    break;
                case SetFirstLaunchAfterUpdateFlagDebugMessage.Type:
                    state.ShowLaunchUpdateCount = SHOW_LAUNCH_UPDATE_COUNT;
                    break;
                case ApplyAppUpdateSuccess.Type:
                    var applySuccess = message.To<ApplyAppUpdateSuccess>();
                    state.ApplyUpdate.Success(applySuccess.NewVersion);
                    // Restarting at 3 keeps IsFirstLaunchAfterUpdate true through the next three
                    // status requests unless the dialog clears it.
                    state.ShowLaunchUpdateCount = SHOW_LAUNCH_UPDATE_COUNT;
                    break;
                case ApplyAppUpdateFailed.Type:
                    var applyFail = message.To<ApplyAppUpdateFailed>();
                    state.ApplyUpdate.Failure(applyFail.Exception);
                    break;
                case ClearFirstLaunchAfterUpdateFlagMessage.Type:
                    // Closing the dialog does not reset the counter while this session has an
                    // applied update.
                    if (state.ApplyUpdate.Object != null)
                    {
                        break;
                    }
                    state.ShowLaunchUpdateCount = 0;
                    break;
                // The middleware forwards every status request to the reducer, including the ones
                // it declines to act on. The count therefore drops by one per request (3, 2, 1,
                // 0), after which IsFirstLaunchAfterUpdate is false; a null count is left as it
                // is.
                case StartFetchAppUpdateStatusAction.Type:
                    if (state.ShowLaunchUpdateCount > 0)
                    {
                        state.ShowLaunchUpdateCount = state.ShowLaunchUpdateCount - 1;
                    }
                    break;
            }

            return state;
        }
    }
}
