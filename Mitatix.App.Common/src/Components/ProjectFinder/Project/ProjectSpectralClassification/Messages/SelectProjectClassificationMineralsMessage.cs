/*
 * A message carrying a project id and a list of mineral group display models. The list reference
 * is stored exactly as passed, so later changes to it are visible through Minerals.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages
{
	internal class SelectProjectClassificationMineralsMessage : Message, IProjectSpecific
	{
		public const string Type = "SelectProjectClassificationMineralsMessage";

		public string ProjectId { get; }
		public List<DisplayModels.MineralGroupDisplayModel> Minerals { get; }

		public SelectProjectClassificationMineralsMessage(string projectId, List<DisplayModels.MineralGroupDisplayModel> minerals) : base(Type)
		{
			ProjectId = projectId;
			Minerals = minerals;
		}
	}
}
