using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;

namespace Mitatix.App.Common.Components.ProjectFinder.Helpers;

public static partial class CapturedLengthHelpers
{
    private partial class SegmentComparer
    {
        /// <summary>
        /// Two segments are the same when they cover the same depths, as GetHashCode assumes.
        /// </summary>
        public bool Equals(SegmentState x, SegmentState y)
        {
            return x.StartDepth == y.StartDepth && x.EndDepth == y.EndDepth;
        }
    }
}
