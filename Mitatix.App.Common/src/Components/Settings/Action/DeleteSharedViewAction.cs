/*
 * Deletes one shared view through the share manager. It dispatches a started message before the
 * remote call and then a succeeded or failed message carrying the same id, so reducers can drop
 * the view at once and then react to the result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ClientResources;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.Settings.Action
{
    public class DeleteSharedViewAction : AsyncAction<AppState>
    {
        public new const string Type = "DeleteSharedViewAction";
        private IShareManager _shareManager;
        private string _idToDelete;

        public DeleteSharedViewAction(string id) : base(Type)
        {
            // The share manager is resolved from the container at construction, so it must be
            // registered before this action is created.
            _shareManager = Mvx.Resolve<IShareManager>();
            _idToDelete = id;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // notify reducers to delete from State
            dispatch(new DeleteSharedViewStarted(_idToDelete));

            try
            {
                await _shareManager.Delete(_idToDelete);
                dispatch(new DeleteSharedViewSucceeded(_idToDelete));
            }
            catch(Exception e)
            {
                dispatch(new DeleteSharedViewFailed(_idToDelete, e));
            }
        }
    }
}
