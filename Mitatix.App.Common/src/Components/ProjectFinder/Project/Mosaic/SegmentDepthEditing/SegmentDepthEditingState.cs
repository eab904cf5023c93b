/*
 * Keeps segment depth editing state per borehole id and sends each message that is both
 * borehole-specific and a segment depth editing message to that borehole's own reducer, creating
 * the entry on first use. Any other message returns the state unchanged.
 */
using System;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class SegmentDepthEditingState
    {
        internal Dictionary<string, BoreholeSegmentState> BoreholeSegmentState { get; set; } = new Dictionary<string, BoreholeSegmentState>();

        /// <summary>
        /// Mutates inputState in place and returns that same instance, so the dictionary keeps its
        /// identity across reductions.
        /// </summary>
        public static SegmentDepthEditingState Reduce(SegmentDepthEditingState inputState, Redux.Message message, AppState appState)
        {
            var type = message.MessageType;

            if (message is IBoreholeSpecific && message is ISegmentDepthEditingMessage)
            {
                var boreholeId = (message as IBoreholeSpecific).BoreholeId;
                var projectId = (message as IProjectSpecific).ProjectId ;

                // A null project id throws before any entry is added, so no borehole state is
                // built without its project.
                if (projectId == null)
                {
                    throw new ArgumentNullException("projectId", "ProjectId cannot be null in SegmentDepthEditingState.Reduce");
                }

                if (inputState.BoreholeSegmentState.ContainsKey(boreholeId))
                {
                    inputState.BoreholeSegmentState[boreholeId] = SegmentDepthEditing.BoreholeSegmentState.Reduce(inputState.BoreholeSegmentState[boreholeId], message, appState);
                }
                else
                {
                    // An unseen borehole gets a fresh state seeded with its project and borehole
                    // ids, and the same message is then applied to it.
                    inputState.BoreholeSegmentState.Add(boreholeId, new BoreholeSegmentState(projectId, boreholeId));
                    inputState.BoreholeSegmentState[boreholeId] = SegmentDepthEditing.BoreholeSegmentState.Reduce(inputState.BoreholeSegmentState[boreholeId], message, appState);
                }
            }

            return inputState;
        }
    }
}
