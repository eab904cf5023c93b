/*
 * Read-only lookups over the per-borehole editing state that return null instead of throwing when
 * the borehole, or the box inside it, has no entry.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public static class SegmentDepthEditingStateExtensions
    {
        internal static BoreholeSegmentState GetBoreholeSegmentState(this SegmentDepthEditingState state, string boreholeId)
        {
            BoreholeSegmentState result = null;
            // TryGetValue sets result to null when the id is absent.
            state.BoreholeSegmentState.TryGetValue(boreholeId, out result);

            return result;
        }

        internal static BoxSegmentState GetBoxWithId(this SegmentDepthEditingState state, string boreholeId, string boxId)
        {
            BoreholeSegmentState boreholeResult = null;
            // A missing borehole returns null without looking at any box map.
            if(state.BoreholeSegmentState.TryGetValue(boreholeId, out boreholeResult))
            {
                BoxSegmentState boxResult = null;
                boreholeResult.Boxes.TryGetValue(boxId, out boxResult);

                return boxResult;
            }
            return null;
        }
    }
}
