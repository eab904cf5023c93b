/*
 * Holds the selected client, project, borehole and box and the active editing mode, and rebuilds
 * them in Reduce from navigation and editing messages. The selection properties are get-only, so
 * each such change builds a new instance. The settable properties, including WorkspaceSaveState,
 * PageName and SelectedDepth, are not constructor arguments and fall back to their defaults on
 * every rebuild. Workspace save and delete messages instead update WorkspaceSaveState on the
 * existing instance. Every property is JsonIgnore'd, so none of this is written by JSON
 * serialization.
 */
using System;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components
{
	public class NavigationState
	{
		/// <summary>
		/// None is the constructor default. The others are per-borehole depth or mask editing and
		/// two project-wide modes.
		/// </summary>
		public enum EditingState
		{
			None, DepthPointEditing, DepthSegmentEditing, BoxMaskEditing, CoreMaskEditing,
			ProjectSpectralClassification, ProjectExploration
		}

		/// <summary>
		/// Each new NavigationState starts with an idle save state, so any navigation change drops
		/// a pending error or Done flag.
		/// </summary>
		[JsonIgnore]
		public WorkspaceSaveState WorkspaceSaveState { get; set; } = new WorkspaceSaveState(false, null, false);
		
		/// <summary>
		/// Leaving out currentlyEditing resets the mode to None, which several Reduce cases rely
		/// on.
		/// </summary>
		public NavigationState(string clientId = null,  string projectId = null, string boreholeId = null, string boxId = null, EditingState currentlyEditing = EditingState.None)
        {
            ClientId = clientId;
			ProjectId = projectId;
			BoreholeId = boreholeId;
			BoxId = boxId;
			CurrentlyEditing = currentlyEditing;
		}

		[JsonIgnore]
		public string ProjectId { get; }
		[JsonIgnore]
		public string ClientId { get; }
		[JsonIgnore]
		public string BoreholeId { get; }

		[JsonIgnore]
		public string BoreholeDetail { get; set; }

		[JsonIgnore]
		public string BoxId { get; }

		[JsonIgnore]
		public EditingState CurrentlyEditing { get; }

		[JsonIgnore]
		public bool TrayMasking { get; }

		[JsonIgnore]
		public NavigationOptions CurrentNavigationOption { get; set; }

		[JsonIgnore]
		public string PageName { get; set; }

		/// <summary>
		/// The depth last selected on a report and the borehole it was selected on.
		/// </summary>
		[JsonIgnore]
		public (string Object, double Depth)? SelectedDepth { get; set; }

		/// <summary>
		/// Matches on MessageType strings; an unknown type returns input unchanged.
		/// </summary>
		public static NavigationState Reduce(NavigationState input, Message message)
		{
			switch (message.MessageType)
			{
                // Client and project come from the message; borehole, box and editing mode are
                // cleared.
                case "SelectProject":
					return new NavigationState(message.To<SelectProject>().ClientId, message.To<SelectProject>().ProjectId, null, null);
				case "UnselectProject":
					return new NavigationState(null, null, null, null);
				case "SelectBoreholeMessage":
					return new NavigationState(input.ClientId, input.ProjectId, message.To<SelectBoreholeMessage>().BoreholeId,
						null, input.CurrentlyEditing);
				// With KeepEditState, for example while in BoxMaskEditing, the borehole and box
				// clear but the mode stays; otherwise the mode returns to None.
				case "UnselectBoreholeMessage":
					var unselectBoreholeMessage = message.To<UnselectBoreholeMessage>();
					if (unselectBoreholeMessage.KeepEditState)
						return new NavigationState(input.ClientId, input.ProjectId, null,
							null, input.CurrentlyEditing);
					return new NavigationState(input.ClientId, input.ProjectId, null, null);
				case "UnselectEditingMessage":
					// Keeps every id and resets only the editing mode, by leaving out the
					// argument.
					return new NavigationState(input.ClientId, input.ProjectId, input.BoreholeId, input.BoxId);
				case SelectBoxMessage.Type:
					var selectBoxMessage = message.To<SelectBoxMessage>();
					return new NavigationState(input.ClientId, input.ProjectId, input.BoreholeId, selectBoxMessage.BoxId, input.CurrentlyEditing);
				case UnselectBoxMessage.Type:
					return new NavigationState(input.ClientId, input.ProjectId, input.BoreholeId, null, input.CurrentlyEditing);
                // Entering either depth editing mode clears the box; both completion messages
                // below return to None and also clear it.
                case "SelectPointDepthEditing":
					return new NavigationState(input.ClientId, input.ProjectId, input.BoreholeId, null, EditingState.DepthPointEditing);
				case "CompleteDepthEditingSuccess":
					return new NavigationState(input.ClientId, input.ProjectId, input.BoreholeId, null);
				case "CompleteDepthEditing":
					return new NavigationState(input.ClientId, input.ProjectId, input.BoreholeId, null);
                case "SelectTrayMaskEditing":
					var selectTrayMaskEditingMessage = message.To<SelectTrayMaskEditing>();
					// The mode is taken from the message: BoxMaskEditing or CoreMaskEditing, as
					// set by the ActionsCreator factories.
					return new NavigationState(input.ClientId, input.ProjectId, input.BoreholeId, null, selectTrayMaskEditingMessage.EditingState);
				case "StopTrayMaskEditing":
					return new NavigationState(input.ClientId, input.ProjectId, input.BoreholeId, null);			
				case "NavigateToTrayMaskEditor":
					var navigateToTrayMaskEditor = message.To<NavigateToTrayMaskEditor>();
					// Moving into and out of the tray mask editor changes only the box, keeping
					// the mode.
					return new NavigationState(input.ClientId, input.ProjectId, input.BoreholeId, navigateToTrayMaskEditor.BoxId, input.CurrentlyEditing);
				case "NavigateBackToTrayMaskSelector":
					return new NavigationState(input.ClientId, input.ProjectId, input.BoreholeId, null, input.CurrentlyEditing);
				case "SelectSegmentDepthEditing":
					return new NavigationState(input.ClientId, input.ProjectId, input.BoreholeId, null, EditingState.DepthSegmentEditing);
				case "CompleteSegmentDepthEditing":
					return new NavigationState(input.ClientId, input.ProjectId, input.BoreholeId, null, EditingState.None);
				case "DeleteWorkspaceFailed":
				case "DeleteWorkspaceStarted":
				case "DeleteWorkspaceSuccess":
				case "FetchWorkspacesSuccess":
				case "DisableWorkspaceHintMessage":
				case "SaveWorkspaceStarted":
				case "SaveWorkspaceSuccess":
				case "SaveWorkspaceFailed":
					// Returns the same NavigationState instance; the change shows only in the
					// WorkspaceSaveState it now holds.
					input.WorkspaceSaveState = WorkspaceSaveState.Reduce(input.WorkspaceSaveState, message);
					return input;
				case "NavigateToProjectSpectralClassificationMessage":
					// Project-level modes clear borehole and box. ExploreSpecificReportMessage
					// also lands in ProjectExploration.
					return new NavigationState(input.ClientId, input.ProjectId, null, null, EditingState.ProjectSpectralClassification);
				case "NavigateToProjectExplorationMessage":
					return new NavigationState(input.ClientId, input.ProjectId, null, null, EditingState.ProjectExploration);
				case "ExploreSpecificReportMessage":
					return new NavigationState(input.ClientId, input.ProjectId, null, null, EditingState.ProjectExploration);
                default:
					return input;
			}
		}
	}
}
