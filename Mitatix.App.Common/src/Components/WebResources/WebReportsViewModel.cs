/*
 * Builds the web report entries shown to the user from WebResourcesState in AppState, with the
 * same comparison scheme as the tutorial list. Init dispatches FetchWebResources. Update compares
 * the shown WebResourceReport items with the state list and, when _webReportsLoaded is false,
 * rebuilds WebReports in DisplayOrder. The loaded flag depends on the configured WebReportsType as
 * well as on the list contents.
 */
using Mitatix.App.Common.Components.Settings;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.WebResources
{
    public class WebReportsViewModel : MvxComponent<AppState>
    {
        public LoaderViewModel Loader { get; private set; }

        /// <summary>
        /// Public; overwritten with the state's roles each time a rebuild is attempted.
        /// </summary>
        public List<string> userAggregatedRoles;

        public ObservableCollection<MvxViewModel> WebReports { get; private set; } = new ObservableCollection<MvxViewModel>();

        public IEnumerable<ShareViewDisplayModel> SharedViews { get; set; } = new List<ShareViewDisplayModel>();

        public WebReportsViewModel(IStore<AppState> store) : base(store)
        {
            _store = store;
        }

        protected override void Update(AppState state)
        {
            // Count() enumerates the state list, which is enumerated again for the ordering below.
            if (WebReports.Count != state.WebResourcesState.WebResourcesList.Count())
            {
                _webReportsLoaded = false;
            }

            if (WebReports.Count > 0 && state.WebResourcesState.WebResourcesList.Count() > 0)
            {
                var orderedStateWebReportsList = state.WebResourcesState.WebResourcesList.OrderBy(x => x.DisplayOrder);
                // Every item added to WebReports below is a WebResourceReport, so the Cast
                // succeeds.
                var orderedWebReports = WebReports.Cast<WebResourceReport>().OrderBy(x => x.DisplayOrder);

                // Each side is joined into one string of title, description, resource URL and
                // image URL in DisplayOrder. For example, the same count but one changed
                // description makes the strings differ and clears the flag.
                var stateText = "";
                foreach (var webReport in orderedStateWebReportsList)
                {
                    stateText += webReport.Title + webReport.Description + webReport.ResourceUrl + webReport.ImgUrl;
                }

                var shownText = "";
                foreach (WebResourceReport webReport in orderedWebReports)
                {
                    shownText += webReport.Title + webReport.Description + webReport.ResourceUrl + webReport.ImgUrl;
                }

                if (stateText.Length != shownText.Length)
                {
                    _webReportsLoaded = false;
                }
                else if (stateText != shownText)
                {
                    _webReportsLoaded = false;
                }
            }

            if (!_webReportsLoaded)
            {
                // Stop fetching web resources prior to authentication
                userAggregatedRoles = state.FeaturePermissionSet.FeatureUserRoles;
                // Returning before Clear keeps the current entries and leaves the flag false for
                // the next Update.
                if (userAggregatedRoles.Count == 0)
                {
                    return;
                };

                WebReports.Clear();

                // Check for role permission
                foreach (var webReport in state.WebResourcesState.WebResourcesList.OrderBy(x => x.DisplayOrder))
                {
                    var rolesIntersected = state.FeaturePermissionSet.FeatureUserRoles.Intersect(webReport.TargetedRoles);
                    var hasTargetedRoles = rolesIntersected.ToArray().Length == 0 ? true : false;

                    // Besides the display fields, each entry keeps the server resource itself and
                    // its BaseServerUrl.
                    var webReportViewModel = new WebResourceReport(_store)
                    {
                        WebReportServerResource = webReport,
                        Title = webReport.Title,
                        Description = webReport.Description,
                        BaseServerUrl = webReport.BaseServerUrl,
                        ImgUrl = webReport.ImgUrl,
                        ResourceUrl = webReport.ResourceUrl,
                        DisplayOrder = webReport.DisplayOrder,
                        ResourceType = webReport.ResourceType,
                        IsTargetedRole = hasTargetedRoles
                    };

                    WebReports.Add(webReportViewModel);
                }

                // Stop further download if web resources is location based
                if(state.SettingsState.WebReportsType == AppConfig.AppControl.WEB_RESOURCES_TYPE_FROM_ACTIVE_PROJECT_LOCATION && state.WebResourcesState.WebResourcesList.Count() > 0)
                {
                    _webReportsLoaded = true;
                }
            }
        }

        #region ViewModel Actions

        public ICommand HomeCommand
        {
            // A new command is created on each read; running it closes this view model.
            get { return new MvxCommand(Home); }
        }

        private void Home()
        {
            Close(this);
        }
        #endregion

        /// <summary>
        /// boxId is not used. The view only requests web resources, which come back through Update.
        /// </summary>
        public virtual void Init(string boxId)
        {
            ViewWebReportsCommandHandler();
        }

        private void ViewWebReportsCommandHandler()
        {
            Dispatch(FetchWebReports());
        }

        public static Message FetchWebReports()
        {
            return new Messages.FetchWebResources();
        }

        #region Fields

        private bool _webReportsLoaded;
        private readonly IStore<AppState> _store;

        #endregion
    }
}
