/*
 * A message carrying a project id and a do-not-show flag. Both are fixed at construction through
 * getter-only properties, and a Type string is passed to the base Message.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages
{
	internal class DoNotShowProjectMineralUnsavedChangesMessageChanged : Message, IProjectSpecific
	{
		public const string Type = "DoNotShowProjectMineralUnsavedChangesMessageChanged";

		public DoNotShowProjectMineralUnsavedChangesMessageChanged(string projectId, bool doNotShow) : base(Type)
		{
			ProjectId = projectId;
			DoNotShow = doNotShow;
		}

		public string ProjectId { get; }
		public bool DoNotShow { get; }
	}
}
