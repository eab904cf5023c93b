/*
 * A message holding a project id. Unlike most messages here, it is not marked IProjectSpecific.
 * Its Type string goes to the base Message.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages
{
	public class NavigateToProjectSpectralClassificationMessage : Message
	{
		public const string Type = "NavigateToProjectSpectralClassificationMessage";
		public NavigateToProjectSpectralClassificationMessage(string projectId) : base(Type)
		{
			ProjectId = projectId;
		}
		public string ProjectId { get; private set; }
	}
}
