/*
 * Message for segment depth editing that reports a failed request for the borehole lock. It
 * carries the project and borehole ids through its base interfaces, and the exception that caused
 * the failure.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using System.Runtime.CompilerServices;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public partial interface ISegmentEditingBoreholeLockRetrievalFailed : IBoreholeSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        System.Exception Exception { get; }
    }
}
