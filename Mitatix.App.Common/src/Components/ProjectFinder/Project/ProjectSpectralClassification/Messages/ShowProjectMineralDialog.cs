/*
 * A message carrying a project id and which ProjectMineralDialog value to show. Both are set once
 * in the constructor, and a Type string is passed to the base Message.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages
{
	internal class ShowProjectMineralDialog : Message, IProjectSpecific
	{
		public const string Type = "ShowProjectMineralDialog";
		public string ProjectId { get; private set; }
		public ProjectSpectralClassificationState.ProjectMineralDialog DialogOption { get; private set; }

		public ShowProjectMineralDialog(string projectId, ProjectSpectralClassificationState.ProjectMineralDialog dialogOption) : base(Type)
		{
			ProjectId = projectId;
			DialogOption = dialogOption;
		}
	}
}
