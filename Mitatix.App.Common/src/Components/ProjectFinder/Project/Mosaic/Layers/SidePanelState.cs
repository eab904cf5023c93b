/*
 * Keeps per-section expand flags for a side panel, updated by a reducer that handles only
 * "SidePanelExpandChange" messages by mutating and returning the same state object.
 */
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers
{
  public class SidePanelState
  {
    public Dictionary<string, bool> ProductExpandState = new Dictionary<string, bool>();

    public DateTime ChangedDate { get; set; }

    public static SidePanelState Reduce(SidePanelState state, Message message)
    {
      if (message.MessageType == "SidePanelExpandChange")
      {
        SidePanelExpandChange sidePanelExpandChange = message.To<SidePanelExpandChange>();
        Dictionary<string, bool> productExpandState = state.ProductExpandState;
        // The indexer adds an unseen section or overwrites an existing one, so repeated messages
        // just reset the flag.
        productExpandState[sidePanelExpandChange.Section] = sidePanelExpandChange.IsExpanded;
        state.ProductExpandState = productExpandState;
        state.ChangedDate = DateTime.Now;
        return state;
      }
      // Other message types leave the state and ChangedDate untouched.
      return state;
    }
  }
}
