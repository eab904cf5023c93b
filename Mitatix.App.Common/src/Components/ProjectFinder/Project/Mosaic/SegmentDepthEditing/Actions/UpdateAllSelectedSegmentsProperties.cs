using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.ViewModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// An action that encompasses multiple
    /// edited segment properties.
    /// </summary>
    internal class UpdateAllSelectedSegmentsProperties : AsyncAction<AppState>
    {
        public const string Type = "UpdateAllSelectedSegmentsPropertiesAction";

        /// <summary>
        /// The project id.
        /// </summary>
        private readonly string _projectId;

        /// <summary>
        /// The borehole id.
        /// </summary>
        private readonly string _boreholeId;

        /// <summary>
        /// The <see cref="ISelectedSegmentsPropertiesAction"/>s that are associated with
        /// updating segment properties.
        /// </summary>
        private readonly IEnumerable<ISelectedSegmentsPropertiesAction> _actions;

        /// <summary>
        ///  Initializes a new instance of the <see cref="UpdateAllSelectedSegmentsProperties"/> class.
        /// </summary>
        public UpdateAllSelectedSegmentsProperties(string projectId, string boreholeId, IEnumerable<ISelectedSegmentsPropertiesAction> actions) : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _actions = actions;
        }

        /// <summary>
        ///  Executes the action.
        /// </summary>
        /// <param name="dispatch">
        /// The dispatch.
        /// </param>
        /// <param name="getState">
        /// The get state.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // The fully qualified name picks the Started message from the Messages namespace.
            dispatch(new Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages.UpdateAllSelectedSegmentsPropertiesStarted(_projectId, _boreholeId));
            try
            {
                // The actions run in the order given. If two of them set the same property on the
                // same segment, the last one wins.
                foreach (var action in _actions)
                {
                    action.Run();
                }
                // Pixel sizes are recomputed only once all the actions have run, and only once per
                // segment. For example, a start edit and an end edit on the same segment lead to
                // one recompute using both new depths.
                foreach (var segment in _actions.Select(x => x.Segment).Distinct())
                {
                    segment.SetPixelSize();
                }
                // Success is sent only when every action and every recompute has finished. If one
                // throws, the edits already applied are kept and a Failed message is sent instead.
                dispatch(new Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages.UpdateAllSelectedSegmentsPropertiesSuccess(_projectId, _boreholeId));
            }
            catch (Exception e)
            {
                dispatch(new Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages.UpdateAllSelectedSegmentsPropertiesFailed(_projectId, _boreholeId, e));
            }
        }
    }
}
