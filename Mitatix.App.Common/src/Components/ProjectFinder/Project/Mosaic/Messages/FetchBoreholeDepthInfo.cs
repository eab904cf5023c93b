/*
 * Fetches the segments of one borehole from a segment read model and reports the progress as
 * messages. Execute looks the borehole up in the current state and, if it is found, dispatches
 * Started, awaits GetSegments, and then dispatches Succeeded with the returned modified date or
 * Failed with the error. When the read model reports a change, GetSegments dispatches one
 * FetchBoxDepthInfoSucceeded per box before Execute dispatches Succeeded. The three message
 * classes carry the project and borehole ids and are marked as borehole-specific
 * segment-depth-editing messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
	public class FetchBoreholeDepthInfo: AsyncAction<AppState>
	{
		public const string Type = nameof(FetchBoreholeDepthInfo);

		private readonly string _boreholeId;
		private readonly string _projectId;
		private readonly ISegmentReadModel _segmentReadModel;

		public FetchBoreholeDepthInfo(string projectId, string boreholeId, ISegmentReadModel segmentReadModel) : base(Type)
		{
			_projectId = projectId;
			_boreholeId = boreholeId;
			_segmentReadModel = segmentReadModel;
		}

		public override async Task Execute(Action<Message> dispatch, Func<AppState> getState,
			CancellationToken cancellationToken)
		{
			// State is read once, before any await; if the borehole is absent nothing is
			// dispatched, not even Started.
			var borehole = AppStateSelectors.GetBorehole(getState(), _projectId, _boreholeId);
			if (borehole == null)
				return;

			// The modified date stored with the borehole's segments goes to the read model, and
			// the date it returns travels back in the Succeeded message.
			DateTime? modifiedDate = borehole.Segments.ModifiedDate;

			dispatch(new FetchBoreholeDepthInfoStarted(_projectId, _boreholeId));

			try
			{
				var cachable = await GetSegments(dispatch, modifiedDate);
				// This runs only after GetSegments has dispatched every per-box message, so box
				// data is in place before the borehole-level completion.
				dispatch(new FetchBoreholeDepthInfoSucceeded(_projectId, _boreholeId, cachable.ModifiedDate));
			}
			catch (Exception ex)
			{
				// A TaskCanceledException is replaced by a generic timeout exception; any other
				// exception is passed on unchanged.
				var exception = ex is TaskCanceledException ? new Exception("The request timed out.") : ex;
				dispatch(new FetchBoreholeDepthInfoFailed(_projectId, _boreholeId, exception));
			}
		}

		private async Task<Cachable<List<Segment>>> GetSegments(Action<Message> dispatch, DateTime? modifiedDate)
		{
			var cachable = await _segmentReadModel.GetSegmentsForBorehole(_boreholeId, modifiedDate, overrideSegments: true);

			// When DidChange is false no box messages go out, but the caller still dispatches
			// Succeeded with the returned date.
			if (cachable.DidChange)
			{
				// Example: segments with BoxId A, A, B give two groups, so two messages: A with
				// two segments and B with one, in order of first occurrence.
				var segmentGroups = cachable.Data.GroupBy(x => x.BoxId);
				foreach (var segmentGroup in segmentGroups)
				{
					dispatch(new FetchBoxDepthInfoSucceeded(_projectId, _boreholeId, segmentGroup.Key,
						segmentGroup.ToList()));
				}
			}

			return cachable;
		}
	}

	public class FetchBoreholeDepthInfoStarted : Message, IBoreholeSpecific, SegmentDepthEditing.Messages.ISegmentDepthEditingMessage
	{
		public const string Type = nameof(FetchBoreholeDepthInfoStarted);
		public string BoreholeId { get; }
		public string ProjectId { get; }

		public FetchBoreholeDepthInfoStarted(string projectId, string boreholeId) : base(Type)
		{
			ProjectId = projectId;
			BoreholeId = boreholeId;
		}
	}

	public class FetchBoreholeDepthInfoSucceeded : Message, IBoreholeSpecific, SegmentDepthEditing.Messages.ISegmentDepthEditingMessage
	{
		public const string Type = nameof(FetchBoreholeDepthInfoSucceeded);

		public FetchBoreholeDepthInfoSucceeded(string projectId, string boreholeId, DateTime? modifiedDate) : base(Type)
		{
			ProjectId = projectId;
			BoreholeId = boreholeId;
			ModifiedDate = modifiedDate;
		}

		public string ProjectId { get; }
		public string BoreholeId { get; }
		public DateTime? ModifiedDate { get; }
	}

	public class FetchBoreholeDepthInfoFailed : Message, IBoreholeSpecific, SegmentDepthEditing.Messages.ISegmentDepthEditingMessage
	{
		public const string Type = nameof(FetchBoreholeDepthInfoFailed);

		public FetchBoreholeDepthInfoFailed(string projectId, string boreholeId, Exception exception) : base(Type)
		{
			ProjectId = projectId;
			BoreholeId = boreholeId;
			Exception = exception;
		}

		public string ProjectId { get; }
		public string BoreholeId { get; }
		public Exception Exception { get; }
	}
}
