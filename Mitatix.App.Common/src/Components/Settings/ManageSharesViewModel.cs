/*
 * Lists the user's shared view links grouped by project and lets the user delete one or open it.
 * On resume the loader starts if idle, which dispatches a retrieve action. Update then rebuilds
 * the display models from ManageSharesState whenever its ChangedDate moves, and wires each model's
 * delete and select callbacks back to this view model. Deleting dispatches an action with the
 * share id, and the next state change refreshes the list. Selecting closes the view and steps the
 * store through project, borehole and link selection in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share;
using Mitatix.App.Common.Components.Settings.Action;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace Mitatix.App.Common.Components.Settings
{
    public class ShareViewDisplayModel
    {
        public string _id { get; set; }

        public string Borehole { get; set; }
        public string Project { get; set; }
        public string DisplayName { get; set; }
        public string ViewInfo { get; set; }
        public string UserInfo { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// Builds a new command on each read. The command passes this model to the callback and
        /// does nothing when the callback is unset.
        /// </summary>
        public ICommand DeleteCommand => new MvxCommand(() => DeleteAction?.Invoke(this));
        public ICommand SelectCommand => new MvxCommand(() => SelectAction?.Invoke(this));

        public Action<ShareViewDisplayModel> DeleteAction { get; set; }
        public Action<ShareViewDisplayModel> SelectAction { get; set; }

        public string ProjectId { get; internal set; }
        public string BoreholeId { get; internal set; }
        public string ClientId { get; internal set; }
        public SharedViewDto SharedView { get; internal set; }
    }

    public class SharedViewDisplayGroup
    {
        public string GroupName { get; set; }
        public IEnumerable<ShareViewDisplayModel> SharedViews { get; set; } = new List<ShareViewDisplayModel>();
    }

    public class ManageSharesViewModel : MvxComponent<AppState>
    {
        private LoaderViewModel _loader;
        private IEnumerable<ShareViewDisplayModel> _sharedViews = new List<ShareViewDisplayModel>();
        private bool _isEmpty;
        private IEnumerable<SharedViewDisplayGroup> _groupedSharedViews;

        public ManageSharesViewModel(IStore<AppState> store) : base(store)
        {
            // The loader calls LoadExistingShares when it is started, which OnResume does.
            Loader = new LoaderViewModel(LoadExistingShares) {LoadingMessage = "Retrieving links"};
        }

        public LoaderViewModel Loader
        {
            get => _loader;
            private set
            {
                if (Equals(_loader, value))
                {
                    return;
                }

                _loader = value;
                RaisePropertyChanged(() => Loader);
            }
        }

        public ICommand HomeCommand => new MvxCommand(Home);

        public IEnumerable<ShareViewDisplayModel> SharedViews
        {
            get => _sharedViews;
            set
            {
                if (Equals(_sharedViews, value))
                {
                    return;
                }

                _sharedViews = value;
                RaisePropertyChanged(() => SharedViews);
            }
        }

        public bool IsEmpty
        {
            get => _isEmpty;
            set
            {
                if (_isEmpty == value)
                {
                    return;
                }

                _isEmpty = value;
                RaisePropertyChanged(() => IsEmpty);
            }
        }

        public IEnumerable<SharedViewDisplayGroup> GroupedSharedViews
        {
            get => _groupedSharedViews;
            set
            {
                if (Equals(_groupedSharedViews, value))
                {
                    return;
                }

                _groupedSharedViews = value;
                RaisePropertyChanged(() => GroupedSharedViews);
            }
        }

        private void LoadExistingShares()
        {
            Dispatch(new RetrieveExistingSharesAction(true));
        }

        protected override void Update(AppState state)
        {
            // Skips all work unless ManageSharesState carries a ChangedDate different from the
            // last one seen, so unrelated state changes don't rebuild the list.
            if (!DidChange(state.ManageSharesState.ChangedDate))
            {
                return;
            }

            Loader.ErrorMessage = state.ManageSharesState.LoadingError;
            // A delete in progress also shows the busy state. Its loading message is cleared
            // further down, so "Retrieving links" does not appear during a delete.
            Loader.IsLoading = state.ManageSharesState.Loading || state.ManageSharesState.Deleting;

            // ClientId comes from the project held in state and stays null if that project isn't
            // found. A share with no Name gets a title made from its project, its borehole and its
            // creation date, e.g. "North - BH01 " followed by the date. A share counts as unviewed
            // when LastViewedDate still holds default(DateTime).
            SharedViews = state.ManageSharesState.SharedViews.Select(x =>
                new ShareViewDisplayModel
                {
                    _id = x._id,
                    ProjectId = x.ProjectId,
                    ClientId = state.GetProject(x.ProjectId)?.ClientId,
                    Project = x.ProjectName,
                    BoreholeId = x.BoreholeId,
                    Borehole = x.BoreholeName,
                    Url = x.ShareUrl,
                    UserInfo = x.CreatedBy.Email,
                    DisplayName = x.Name ?? $"{x.ProjectName} - {x.BoreholeName} {x.CreatedDate}",
                    DeleteAction = DeleteShare,
                    SelectAction = SelectShare,
                    ViewInfo = x.LastViewedDate == default(DateTime)
                        ? "This share has not been viewed yet."
                        : $"Views: {x.TotalViews}      Views in the past month: {x.LastViewed30DayCount}      Last viewed: {x.LastViewedDate:d}",
                    SharedView = x
                }).ToList();
            // Groups by project name and sorts the groups alphabetically. The result is a deferred
            // query over the list just built, so every Update stores a new object and raises the
            // change.
            GroupedSharedViews = SharedViews.GroupBy(x => x.Project).Select(x => new SharedViewDisplayGroup { GroupName = x.Key, SharedViews = x }).OrderBy(x => x.GroupName);
            Loader.LoadingMessage = state.ManageSharesState.Deleting ? "" : "Retrieving links";
            // The empty state shows only when there are no shares and Loader.HasInfo is false.
            IsEmpty = !SharedViews.Any() && !Loader.HasInfo;
        }

        private void DeleteShare(ShareViewDisplayModel shareModelToDelete)
        {
            // Only dispatches the delete by id. The list updates when the resulting state change
            // reaches Update.
            Dispatch(new DeleteSharedViewAction(shareModelToDelete._id));
        }

        /// <summary>
        /// Runs as async void from the select command, so the catch below is the only handler for
        /// its exceptions. The three dispatches are separated by fixed pauses of 1500 ms and 3000
        /// ms, so the link is selected about 4.5 seconds after the project.
        /// </summary>
        private async void SelectShare(ShareViewDisplayModel shareModelToView)
        {
            try
            {
                Close(this);
                Dispatch(ActionsCreator.SelectProject(shareModelToView.ProjectId, shareModelToView.ClientId));
                await Task.Delay(1500);
                Dispatch(ActionsCreator.SelectBorehole(shareModelToView.ProjectId, shareModelToView.BoreholeId));
                await Task.Delay(3000);
                Dispatch(new SelectLinkMessage(shareModelToView.ProjectId, shareModelToView.SharedView));
            }
            catch (Exception exception)
            {
                HandleError(exception);
            }
        }

        /// <summary>
        /// Shows the error through the loader, as a failed load is shown.
        /// </summary>
        private void HandleError(Exception exception)
        {
            Loader.ErrorMessage = exception.Message;
        }

        private void Home()
        {
            Close(this);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Avoids restarting a load that is already running or one whose loader already has
            // info to show.
            if (!Loader.IsLoading && !Loader.HasInfo)
            {
                Loader.Start();
            }
        }
    }
}
