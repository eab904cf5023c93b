/*
 * Message reporting that loading the library info for a box failed. It carries the project,
 * borehole and box ids together with the caught exception. It implements the project, borehole and
 * box marker interfaces.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages
{
	public class FetchAllBoxLibraryInfoForBoxFailure : Message, IProjectSpecific, IBoreholeSpecific, IBoxSpecific
	{
		public const string Type = "FetchAllBoxLibraryInfoForBoxFailure";
		public string       ProjectId  { get; }
		public string       BoreholeId { get; }
		public string       BoxId      { get; }
		/// <summary>
		/// Holds whatever was caught in FetchAllBoxLibraryInfoForBox.Execute, whether it came from
		/// the read model call or from dispatching Success.
		/// </summary>
		public Exception    Exception  { get; }
		public FetchAllBoxLibraryInfoForBoxFailure(string projectId, string boreholeId, string boxId, Exception ex )
			: base(Type)
		{
			ProjectId  = projectId;
			BoreholeId = boreholeId;
			BoxId      = boxId;
			Exception  = ex;
		}
	}
}
