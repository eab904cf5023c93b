/*
 * Maps each named command the host exposes to a function that turns the current AppState into a
 * Redux message, or into null when the command does nothing in that state.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor;
using Mitatix.App.Common.Redux;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Query;
using Messages = Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor.Messages;

namespace Mitatix.App.SPA.Host.Modules.CommandModule
{
    public static class AvailableCommands
    {
        private static System.Func<AppState, Message> GoBack = (appState) =>
        {
            // GoBack only acts during core or box mask editing with a BoxId set, and then discards
            // the box mask edits. In any other state it yields null.
            if (appState.NavigationState.CurrentlyEditing == NavigationState.EditingState.CoreMaskEditing ||
                appState.NavigationState.CurrentlyEditing == NavigationState.EditingState.BoxMaskEditing)
            {
                if (!string.IsNullOrEmpty(appState.NavigationState.BoxId))
                {
                    return Messages.ActionCreator.DiscardChangesToBoxMask();
                }
            }

            return null;
        };

        /// <summary>
        /// Entries are found by Name with case ignored, so each new entry needs a Name that differs
        /// from the others regardless of case.
        /// </summary>
        public static Dictionary<Command, System.Func<AppState, Message>> Commands = new Dictionary<Command, System
            .Func<AppState, Message>>()
        {
            {new Command(){Name = "GoBack", Description = "Go back to previous page."}, GoBack}
        };
    }
}
