/*
 * A message carrying a project id and the selected page tab. Both are fixed at construction, and a
 * Type string is passed to the base Message.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages
{
	internal class SelectedProjectMineralPageChanged : Message, IProjectSpecific
	{
		public const string Type = "SelectedProjectMineralPageChanged";

		public SelectedProjectMineralPageChanged(string projectId, ProjectMineralPageTab tab) : base(Type)
		{
			ProjectId = projectId;
			Tab = tab;
		}
		public string ProjectId { get; }
		public ProjectMineralPageTab Tab { get; }
	}
}
