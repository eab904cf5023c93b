/*
 * Message carrying the library info loaded for one box. The info is grouped by class group and
 * comes with the project, borehole and box ids. It implements the project, borehole and box marker
 * interfaces.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages
{
	public class FetchAllBoxLibraryInfoForBoxSuccess : Message, IProjectSpecific, IBoreholeSpecific, IBoxSpecific
	{
		public const string           Type = "FetchAllBoxLibraryInfoForBoxSuccess";
		public string                 ProjectId           { get; }
		public string                 BoreholeId          { get; }
		public string                 BoxId               { get; }
		/// <summary>
		/// Maps each class group to its SOM file groups. The constructor stores the dictionary it
		/// receives as is, so this property refers to the same instance the read model returned.
		/// </summary>
		public Dictionary<MultiSomClassGroup, IEnumerable<SOMFileGroup>> AllBoxLibraryInfo { get; }

		public FetchAllBoxLibraryInfoForBoxSuccess( string projectId, string boreholeId, string boxId, Dictionary<MultiSomClassGroup, IEnumerable<SOMFileGroup>> allBoxLibraryInfo )
			: base( Type )
		{
			ProjectId           = projectId;
			BoreholeId          = boreholeId;
			BoxId               = boxId;
			AllBoxLibraryInfo = allBoxLibraryInfo;
		}
	}
}
