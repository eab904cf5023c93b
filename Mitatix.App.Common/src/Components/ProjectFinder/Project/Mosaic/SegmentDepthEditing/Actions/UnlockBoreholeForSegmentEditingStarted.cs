/*
 * Message dispatched as the first step of UnlockBoreholeForSegmentEditing.Execute, before the
 * unlock reason is checked or the lock is fetched. It is therefore sent even when the unlock then
 * fails, and it is followed by either the Success or the Failed message for the same ids.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.ViewModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Action fired off when a borehole starts being unlocked for segment continuity editing
    /// </summary>
    public class UnlockBoreholeForSegmentEditingStarted : Message, IBoreholeSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        /// <summary>
        /// Passed to the Message base as the type name; it must differ from the Success and Failed
        /// type strings.
        /// </summary>
        public const string Type = "UnlockBoreholeForSegmentEditingStarted";

        /// <summary>
        /// The project id.
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// The borehole id.
        /// </summary>
        public string BoreholeId { get; }

        /// <summary>
        /// Only the ids are carried, because nothing about the lock is known yet when this message
        /// is sent.
        /// </summary>
        public UnlockBoreholeForSegmentEditingStarted(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }
}
