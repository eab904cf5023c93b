/*
 * An MvvmCross messenger message, not a Redux Message, carrying its sender, a project id and one
 * mineral group display model.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages
{
	internal class SelectAllClassesInMineralMessage : MvxMessage
	{
		public string ProjectId { get; }
		public DisplayModels.MineralGroupDisplayModel Mineral { get; }

		public SelectAllClassesInMineralMessage(object sender, string projectId, DisplayModels.MineralGroupDisplayModel mineral) : base(sender)
		{
			ProjectId = projectId;
			Mineral = mineral;
		}
	}
}
