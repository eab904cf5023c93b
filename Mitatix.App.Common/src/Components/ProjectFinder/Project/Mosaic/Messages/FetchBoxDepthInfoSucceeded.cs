/*
 * Carries the segments of one box within a borehole. FetchBoreholeDepthInfo dispatches one of
 * these for each distinct box id when the segment data has changed. The message is marked as
 * box-specific and as a segment-depth-editing message.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
	public class FetchBoxDepthInfoSucceeded : Message, IBoxSpecific, SegmentDepthEditing.Messages.ISegmentDepthEditingMessage
	{
		public const string Type = nameof(FetchBoxDepthInfoSucceeded);

		public FetchBoxDepthInfoSucceeded(string projectId, string boreholeId, string boxId, IEnumerable<Segment> segments) : base(Type)
		{
			ProjectId = projectId;
			BoreholeId = boreholeId;
			BoxId = boxId;
			Segments = segments;
		}

		public string BoxId { get; }
		/// <summary>
		/// As built by FetchBoreholeDepthInfo, this is a list whose segments all have this BoxId.
		/// </summary>
		public IEnumerable<Segment> Segments { get; }
		public string BoreholeId { get; }
		public string ProjectId { get; }
	}
}
