/*
 * Message carrying the projects returned by a successful fetch; the list is set once in the
 * constructor, the property has no setter, and the type is the class name.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Messages
{
	public class FetchProjectsSucceeded : Message
	{
		public const string Type = nameof(FetchProjectsSucceeded);
		public FetchProjectsSucceeded(IList<IXTADOR.Shared.Services.ClientResources.DataTransferObjects.Project> projects) : base(Type)
		{
			Projects = projects;
		}

		public IList<IXTADOR.Shared.Services.ClientResources.DataTransferObjects.Project> Projects { get; }
	}
}
