/*
 * Keeps the masking side panel's expanded or collapsed flag for each section and folds
 * expand-change messages into it. The reducer changes the instance it is given and returns that
 * same object rather than a copy; any other message returns the state untouched.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.Masking.MaskingSidePanel
{
    public class MaskingSidePanelState
    {
        /// <summary>
        /// Keyed by section name; a section that has never been toggled has no entry.
        /// </summary>
        public Dictionary<string, bool> ProductExpandState = new Dictionary<string, bool>();
        public DateTime ChangedDate { get; set; }

        public static MaskingSidePanelState Reduce(MaskingSidePanelState state, Message message)
        {
            switch (message.MessageType)
            {
                case SidePanelExpandChange.Type:
                    {
                        SidePanelExpandChange msg = message.To<SidePanelExpandChange>();
                        var productExpandState = state.ProductExpandState;
                        // The indexer adds the section or overwrites it, so toggling the same
                        // section repeatedly still leaves one entry.
                        productExpandState[msg.Section] = msg.IsExpanded;
                        state.ProductExpandState = productExpandState;
                        // Stamped with local time on every handled change, including a change that
                        // sets the flag it already had.
                        state.ChangedDate = DateTime.Now;
                        return state;
                    }
                default:
                    return state;
            }
        }
    }
}
