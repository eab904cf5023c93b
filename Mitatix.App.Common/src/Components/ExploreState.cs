/*
 * Reduces the explore view state: DisplayDepthPoints sets ShowDepthPoints and ShowBoxesMessage
 * replaces the box display map. The input state is changed in place and returned for every
 * message, including message types it does not handle.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components
{
	public class ExploreState
	{
		public bool ShowDepthPoints { get; private set; }
		public IDictionary<string, BoxDisplayState> BoxDisplayStates { get; set; } = new Dictionary<string, BoxDisplayState>();

		public static ExploreState Reduce(ExploreState inputState, Message message)
		{
			switch (message.MessageType)
			{
				case "DisplayDepthPoints":
					inputState.ShowDepthPoints = message.To<DisplayDepthPoints>().DisplayPoints;
					return inputState;
				case "ShowBoxesMessage":
					inputState.BoxDisplayStates = message.To<ShowBoxesMessage>().Boxes;
					return inputState;
			}

			return inputState;
		}
	}
}
