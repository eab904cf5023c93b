/*
 * A message carrying only a project id, tagged with a Type string, equal to the class name, that
 * is passed to the base Message.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages
{
	internal class ShowMassMoveMineralsDialog : Message, IProjectSpecific
	{
		public const string Type = "ShowMassMoveMineralsDialog";
		public string ProjectId { get; private set; }

		public ShowMassMoveMineralsDialog(string projectId) : base(Type)
		{
			ProjectId = projectId;
		}
	}
}
