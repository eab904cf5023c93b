/*
 * Message naming a project and a client to select; both ids are fixed at construction and the type
 * is the class name.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Messages
{
	public class SelectProject : Message
	{
		public const string Type = nameof(SelectProject);
		public SelectProject(string projectId, string clientId) : base(Type)
		{
			ProjectId = projectId;
			ClientId = clientId;
		}

		public string ProjectId { get; }
		public string ClientId { get; }
	}
}
