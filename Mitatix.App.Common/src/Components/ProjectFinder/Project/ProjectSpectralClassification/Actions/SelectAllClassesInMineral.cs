/*
 * Turns a request to select every class of one mineral group into a messenger broadcast. The
 * action is built with a project id, the group's display model and an IMvxMessenger, and Execute
 * publishes one SelectAllClassesInMineralMessage that carries the action itself as sender plus
 * those values.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Plugins.Messenger;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    class SelectAllClassesInMineral : AsyncAction<AppState>
    {
        public const string Type = "SelectAllClassesInMineral";

        private IMvxMessenger messenger;
        private string projectId;
        private MineralGroupDisplayModel mineral;

        public SelectAllClassesInMineral(string projectId, MineralGroupDisplayModel mineral, IMvxMessenger messenger) : base(Type)
        {
            this.projectId = projectId;
            this.mineral = mineral;
            this.messenger = messenger;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Nothing is dispatched and no state is read; Execute awaits nothing, so it finishes
            // synchronously once Publish returns.
            this.messenger.Publish(new SelectAllClassesInMineralMessage(this, this.projectId, this.mineral));
        }
    }
}
