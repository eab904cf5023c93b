/*
 * Folds settings messages into a SettingsState that holds the app's preference flags, hint flags
 * and cache-clearing progress. Reduce switches on the message type, writes the matching property
 * on the instance it was given and returns that same instance. Unrecognised types leave the state
 * unchanged. Most cases copy an Enabled, Disabled or IsEnabled value from the typed message, while
 * the hint cases only ever set their flag to true. CurrentEnvironment, UseTelerikFonts and
 * WebReportsType are never assigned here and change only through their setters.
 */
using System;
using Mitatix.App.Common.Components.Settings.Actions;
using Mitatix.App.Common.Components.Settings.Messages;
using Mitatix.App.Common.Components.Login.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Settings
{
    public class SettingsState
    {
        /// <summary>
        /// Null means no preview context has been received yet. A PreviewUserContextChangedMessage
        /// sets it from the message, and sign-out sets it to false.
        /// </summary>
        public bool? ShowPreviewOptions { get; set; }

        public bool ProjectStatisticsEnabled { get; set; }

        public bool TelemetriesEnabled { get; set; }

        public bool ClusteringEnabled { get; set; }

        public bool HideDragDropHint { get; set; }

        public bool WorkspaceCreationHintViewed { get; set; }

        public bool HeatmapAutoConfigurationEnabled { get; set; }

        public bool DefaultWorkspacesDisabled { get; set; }

        public bool ProductFinderDisabled { get; set; }

        public bool AbsoluteRangeEnabled { get; set; }

        public bool SegmentReportEnabled { get; set; }

        public bool PhotoUploadsEnabled { get; set; }

        public bool AcceleratedSpectralLoadingEnabled { get; set; }

        public AppEnvironment CurrentEnvironment { get; set; }

        public bool UseTelerikFonts { get; set; }

        /// <summary>
        /// How the web reports list is sourced; compared with the AppConfig.AppControl values.
        /// </summary>
        public string WebReportsType { get; set; }

        /// <summary>
        /// Get-only, so one tracker instance lives as long as the state and Reduce updates it in
        /// place.
        /// </summary>
        public UpdateObject<object> ClearAppCache { get; } = new UpdateObject<object>();

        public static SettingsState Reduce(SettingsState state, Message message)
        {
            switch (message.MessageType)
            {
                case DisableWorkspaceHintMessage.Type:
                // Both message types mark the hint as viewed, and nothing in Reduce sets it back
                // to false.
                case StartWorkspaceEditMessage.Type: //hide the hint as soon as there is an active workspace 
                    state.WorkspaceCreationHintViewed = true;
                    break;
                case UserSignedOut.Type: //Reset preview context for the next user
                    // The next user starts with preview options hidden until a
                    // PreviewUserContextChangedMessage of their own arrives.
                    state.ShowPreviewOptions = false;
                    break;
                case ProjectStatisticsEnabledChangedMessage.Type:
                {
                    var m = message.To<ProjectStatisticsEnabledChangedMessage>();
                    state.ProjectStatisticsEnabled = m.Enabled;
                    break;
                }
                case TelemetriesStatusChangeMessage.Type:
                {
                    var m = message.To<TelemetriesStatusChangeMessage>();
                    state.TelemetriesEnabled = m.Enabled;
                    break;
                }
                case ClusteringStatusChangeMessage.Type:
                {
                    var m = message.To<ClusteringStatusChangeMessage>();
                    state.ClusteringEnabled = m.Enabled;
                    break;
                }
                case HideDragDropHintMessage.Type:
                    // Like the workspace hint, this flag only ever becomes true here.
                    state.HideDragDropHint = true;
                    break;
                case HeatmapAutoConfigurationEnabledChangedMessage.Type:
                {
                    var m = message.To<HeatmapAutoConfigurationEnabledChangedMessage>();
                    state.HeatmapAutoConfigurationEnabled = m.Enabled;
                    break;
                }
                case AbsoluteRangeEnabledChangedMessage.Type:
                {
                    var m = message.To<AbsoluteRangeEnabledChangedMessage>();
                    state.AbsoluteRangeEnabled = m.Enabled;
                    break;
                }
                case ClearAppCacheStartedMessage.Type:
                    // Starts the tracker with a Fetch activity. Reduce handles the start and the
                    // failure of cache clearing but has no case for its completion.
                    state.ClearAppCache.Start(UpdateActivity.Fetch);
                    break;
                case ClearAppCacheFailedMessage.Type:
                {
                    var m = message.To<ClearAppCacheFailedMessage>();
                    // Stores the exception from the failed message on the tracker, so the failure
                    // is visible to whatever reads ClearAppCache.
                    state.ClearAppCache.Failure(m.Exception);
                    break;
                }
                case SegmentReportEnabledChangedMessage.Type:
                {
                    var m = message.To<SegmentReportEnabledChangedMessage>();
                    state.SegmentReportEnabled = m.Enabled;
                    break;
                }
                case PhotoUploadsEnabledChangedMessage.Type:
                {
                    var m = message.To<PhotoUploadsEnabledChangedMessage>();
                    state.PhotoUploadsEnabled = m.Enabled;
                    break;
                }
                case PreviewUserContextChangedMessage.Type:
                {
                    var m = message.To<PreviewUserContextChangedMessage>();
                    state.ShowPreviewOptions = m.IsPreviewUser;
                    break;
                }
                case DefaultWorkspacesDisabledChangedMessage.Type:
                {
                    var m = message.To<DefaultWorkspacesDisabledChangedMessage>();
                    // These two cases read a Disabled value, so true here turns the feature off.
                    state.DefaultWorkspacesDisabled = m.Disabled;
                    break;
                }
                case ProductFinderDisabledChangedMessage.Type:
                {
                    var m = message.To<ProductFinderDisabledChangedMessage>();
                    state.ProductFinderDisabled = m.Disabled;
                    break;
                }
                case AcceleratedSpectralLoadingEnabledChangedMessage.Type:
                {
                    var m = message.To<AcceleratedSpectralLoadingEnabledChangedMessage>();
                    // This message carries IsEnabled rather than the Enabled used by the other
                    // toggles.
                    state.AcceleratedSpectralLoadingEnabled = m.IsEnabled;
                    break;
                }
            }

            return state;
        }
    }
}
