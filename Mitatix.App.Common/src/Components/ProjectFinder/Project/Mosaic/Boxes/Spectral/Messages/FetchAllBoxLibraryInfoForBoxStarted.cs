/*
 * Message dispatched before the library info for a box is requested. It carries the project,
 * borehole and box ids, but of the marker interfaces it implements only IBoxSpecific.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages
{
	public class FetchAllBoxLibraryInfoForBoxStarted : Message, IBoxSpecific
	{
		public const string Type = "FetchAllBoxLibraryInfoForBoxStarted";
		public string ProjectId { get; }
		public string BoreholeId { get; }
		public string BoxId { get; }
		public FetchAllBoxLibraryInfoForBoxStarted( string projectId, string boreholeId, string boxId ) : base( Type )
		{
			ProjectId  = projectId;
			BoreholeId = boreholeId;
			BoxId      = boxId;
		}
	}
}
