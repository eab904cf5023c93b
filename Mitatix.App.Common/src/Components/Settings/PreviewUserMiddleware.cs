/*
 * Redux-style middleware that keeps the settings flag ShowPreviewOptions in step with the
 * signed-in user. Handle forwards every message first, then recomputes the flag only for
 * dashboard-start and sign-in messages, and dispatches PreviewUserContextChangedMessage when the
 * result differs from store state. The name check is public and static, so it needs no instance or
 * store.
 */
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Components.Settings.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services;
using MvvmCross.Plugins.File;
using System;

namespace Mitatix.App.Common.Components.Settings
{
    /// <summary>
    /// Decides after dashboard start or sign-in whether preview options are shown, and dispatches a
    /// change only when the value differs from state.
    /// </summary>
    public class PreviewUserMiddleware : IMiddleware<AppState>
    {
        /// <summary>
        /// Queried for the TC flag, current user name and preview flag at dashboard start; on
        /// sign-in only its preview flag is used.
        /// </summary>
        private readonly IAuthenticationContext _authenticationContext;

        public PreviewUserMiddleware(IAuthenticationContext authenticationContext)
        {
            _authenticationContext = authenticationContext;
        }

        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            // Calling next before the switch lets later middleware and reducers handle the message
            // first, so the store.State read below already reflects it. Unrelated messages are
            // forwarded too; the switch only decides whether to add a dispatch.
            next(message);

            switch (message.MessageType)
            {
                case MainDashboardStartedMessage.Type:
                    // Any one of three checks is enough: the user is flagged as a TC user, the
                    // name is in the fixed list, or the context reports a preview user.
                    bool showPreviewOptions = _authenticationContext.IsTCUser()
                                                || IsPreviewUser(_authenticationContext.CurrentUsername)
                                                || _authenticationContext.IsPreviewUser();

                    // Dispatching only on a change avoids redundant updates. Example: state false
                    // and a listed user gives true, so one dispatch; at the next dashboard start
                    // the state is already true, so nothing is sent. The dispatched message passes
                    // through this middleware again and falls to default.
                    if (store.State.SettingsState.ShowPreviewOptions != showPreviewOptions)
                        store.Dispatch(new PreviewUserContextChangedMessage(showPreviewOptions));
                    break;
                case Login.Messages.UserSignedIn.Type:
                    // The typed form exposes the Username and IsTCUser values that the check below
                    // uses.
                    var signInMessage = message.To<Login.Messages.UserSignedIn>();
                    // On sign-in the TC flag and name come from the message rather than the
                    // context.
                    var newShowPreviewOptions = IsPreviewUser(signInMessage.Username) || signInMessage.IsTCUser || _authenticationContext.IsPreviewUser();
                    // Same change-only guard as the dashboard case, so signing in as a user whose
                    // flag already matches state dispatches nothing.
                    if (store.State.SettingsState.ShowPreviewOptions != newShowPreviewOptions)
                        store.Dispatch(new PreviewUserContextChangedMessage(newShowPreviewOptions));
                    break;
                // Returning here is the same as break, since nothing follows the switch; no
                // dispatch happens for other message types.
                default: return;
            }
        }

        /// <summary>
        /// Left empty because this middleware needs no setup when the store is created.
        /// </summary>
        public void Initialize(IStore<AppState> store)
        {
        }

        /// <summary>
        /// Compares the lower-cased name against a fixed list, so case does not matter; null or
        /// empty names always return false.
        /// </summary>
        public static bool IsPreviewUser(string username)
        {
            if (string.IsNullOrEmpty(username))
                return false;

            // Every list entry is written in lower case, so a mixed-case name still matches once
            // lowered here.
            string lowerCaseUsername=username.ToLower();
            // Matching is exact equality after lowering, with no trimming, so a name with
            // surrounding spaces or a different domain returns false. The list holds 35 entries;
            // granting preview access to another account means adding a clause here.
            return (lowerCaseUsername == "preview01@company.example")
            || (lowerCaseUsername == "preview02@company.example")
            || (lowerCaseUsername == "preview03@company.example")
            || (lowerCaseUsername == "preview04@company.example")
            || (lowerCaseUsername == "preview05@company.example")
            || (lowerCaseUsername == "preview06@company.example")
            || (lowerCaseUsername == "preview07@company.example")
            || (lowerCaseUsername == "preview08@company.example")
            || (lowerCaseUsername == "preview09@company.example")
            || (lowerCaseUsername == "preview10@company.example")
            || (lowerCaseUsername == "preview11@company.example")
            || (lowerCaseUsername == "preview12@company.example")
            || (lowerCaseUsername == "preview13@company.example")
            || (lowerCaseUsername == "preview14@company.example")
            || (lowerCaseUsername == "preview15@company.example")
            || (lowerCaseUsername == "preview16@company.example")
            || (lowerCaseUsername == "preview17@company.example")
            || (lowerCaseUsername == "preview18@company.example")
            || (lowerCaseUsername == "preview19@company.example")
            || (lowerCaseUsername == "preview20@company.example")
            || (lowerCaseUsername == "preview21@company.example")
            || (lowerCaseUsername == "preview22@company.example")
            || (lowerCaseUsername == "preview23@company.example")
            || (lowerCaseUsername == "preview24@company.example")
            || (lowerCaseUsername == "preview25@company.example")
            || (lowerCaseUsername == "preview26@company.example")
            || (lowerCaseUsername == "preview27@company.example")
            || (lowerCaseUsername == "preview28@company.example")
            || (lowerCaseUsername == "preview29@company.example")
            || (lowerCaseUsername == "preview30@company.example")
            || (lowerCaseUsername == "preview31@company.example")
            || (lowerCaseUsername == "preview32@company.example")
            || (lowerCaseUsername == "preview33@company.example")
            || (lowerCaseUsername == "preview34@company.example")
            || (lowerCaseUsername == "preview35@company.example");
        }
    }
}
