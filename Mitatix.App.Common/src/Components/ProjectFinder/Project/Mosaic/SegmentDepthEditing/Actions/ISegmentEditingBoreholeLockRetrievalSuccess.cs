/*
 * Message for segment depth editing that reports a successful request for the borehole lock. It
 * carries the lock data it obtained, plus the project and borehole ids inherited from its base
 * interfaces.
 */
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public partial interface ISegmentEditingBoreholeLockRetrievalSuccess : IBoreholeSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        IBoreholeLockData SegmentEditingLock { get; }
    }
}
