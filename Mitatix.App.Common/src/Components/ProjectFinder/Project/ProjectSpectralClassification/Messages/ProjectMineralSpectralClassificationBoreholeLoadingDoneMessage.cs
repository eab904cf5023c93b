/*
 * A message carrying a project id and a borehole id. Both are set once in the constructor, and a
 * Type string, equal to the class name, is passed to the base Message.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages
{
	internal class ProjectMineralSpectralClassificationBoreholeLoadingDoneMessage : Message, IProjectSpecific
	{
		public const string Type = "ProjectMineralSpectralClassificationBoreholeLoadingDoneMessage";

		public ProjectMineralSpectralClassificationBoreholeLoadingDoneMessage(string projectId, string boreholeId) : base(Type)
		{
			ProjectId = projectId;
			BoreholeId = boreholeId;
		}
		public string ProjectId { get; private set; }
		public string BoreholeId { get; private set; }
	}
}
