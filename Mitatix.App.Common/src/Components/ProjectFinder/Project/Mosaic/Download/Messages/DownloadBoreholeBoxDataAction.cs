/*
 * Async action that fetches box details for a list of boxes in one borehole. It dispatches a
 * started message, runs one FetchBoxDetail action per box id concurrently, and dispatches a
 * completed message after all have finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using JetBrains.Annotations;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class DownloadBoreholeBoxDataAction : AsyncAction<AppState>, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = nameof(DownloadBoreholeBoxDataAction);

        public DownloadBoreholeBoxDataAction(string projectId, string boreholeId, IEnumerable<string> boxIds) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            _boxIds = boxIds;
        }

        private readonly IEnumerable<string> _boxIds;

        public string ProjectId { get; }

        public string BoreholeId { get; }

        public override async Task Execute([NotNull] Action<Message> dispatch, [NotNull] Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new FetchBoreholeBoxDataStarted(BoreholeId));

            // ToList creates every action up front, enumerating the box ids once.
            var boxDetailActions = _boxIds.Select(boxId => ActionCreator.FetchBoxDetail(ProjectId, BoreholeId, boxId)).ToList();
            // Each action is cast to AsyncAction<AppState> and run directly with this action's
            // dispatch, getState and token rather than dispatched. If any run throws, WhenAll
            // faults, the completed message is not sent and the exception reaches the caller. An
            // empty id list goes straight from started to completed.
            await Task.WhenAll(boxDetailActions.Select(x => ((AsyncAction<AppState>)x).Execute(dispatch, getState, cancellationToken)));

            dispatch(new FetchBoreholeBoxDataCompleted(ProjectId, BoreholeId));
        }
    }
}
