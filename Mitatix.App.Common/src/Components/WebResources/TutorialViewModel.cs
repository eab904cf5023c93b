/*
 * Builds the tutorial items shown to the user from the tutorial list in AppState. Init dispatches
 * FetchTutorials. Each Update compares the displayed items with the state and, when they differ or
 * were never loaded, rebuilds TutorialItems in DisplayOrder. _tutorialsLoaded carries that result
 * between calls, so an unchanged list is not rebuilt.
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
    public class TutorialViewModel : MvxComponent<AppState>
    {
        public LoaderViewModel Loader { get; private set; }

        private List<string> userAggregatedRoles;

        public ObservableCollection<Tutorials> TutorialItems { get; private set; } = new ObservableCollection<Tutorials>();

        public IEnumerable<ShareViewDisplayModel> SharedViews { get; set; } = new List<ShareViewDisplayModel>();

        public TutorialViewModel(IStore<AppState> store) : base(store)
        {
            _store = store;
        }

        protected override void Update(AppState state)
        {
            // Taken once, so the count and both orderings below read the same snapshot.
            var tutorialList = state.WebResourcesState.TutorialList.ToList();

            // A different count forces a rebuild; for example, 2 items shown but 3 in state.
            if (TutorialItems.Count != tutorialList.Count)
            {
                _tutorialsLoaded = false;
            }
            // With items on both sides, each side is joined into one string of title, description,
            // resource URL and image URL in DisplayOrder. Any difference, such as one changed
            // title, clears the flag.
            if (TutorialItems.Count > 0 && tutorialList.Count > 0)
            {
                var orderedStateWebResourcesList = tutorialList.OrderBy(x => x.DisplayOrder);
                var orderedTutorials = TutorialItems.OrderBy(x => x.DisplayOrder);

                var stateText = "";
                foreach (var webResource in orderedStateWebResourcesList)
                {
                    stateText += webResource.Title + webResource.Description + webResource.ResourceUrl + webResource.ImgUrl;
                }

                var shownText = "";
                foreach (Tutorials webResource in orderedTutorials)
                {
                    shownText += webResource.Title + webResource.Description + webResource.ResourceUrl + webResource.ImgUrl;
                }

                if (stateText.Length != shownText.Length)
                {
                    _tutorialsLoaded = false;
                }
                else if (stateText != shownText)
                {
                    _tutorialsLoaded = false;
                }
            }

            if (!_tutorialsLoaded)
            {
                // Stop fetching web resources prior to authentication
                userAggregatedRoles = state.FeaturePermissionSet.FeatureUserRoles;
                // Returning before Clear keeps the items already shown and leaves the flag false,
                // so the next Update tries again.
                if (userAggregatedRoles.Count == 0)
                {
                    return;
                }
                
                // The list is rebuilt from scratch, one Tutorials item per state entry, each given
                // the store.
                TutorialItems.Clear();

                // Check for role permission
                foreach (var tutorial in tutorialList.OrderBy(x => x.DisplayOrder))
                {
                    var rolesIntersected = state.FeaturePermissionSet.FeatureUserRoles.Intersect(tutorial.TargetedRoles);
                    var hasTargetedRoles = rolesIntersected.ToArray().Length == 0 ? true : false;

                    var tutorialModel = new Tutorials(_store)
                    {
                        Title = tutorial.Title,
                        Description = tutorial.Description,
                        ImgUrl = tutorial.ImgUrl,
                        ResourceUrl = tutorial.ResourceUrl,
                        DisplayOrder = tutorial.DisplayOrder,
                        ResourceType = tutorial.ResourceType,
                        IsTargetedRole = hasTargetedRoles
                    };

                    TutorialItems.Add(tutorialModel);
                }

                // An empty state list leaves the flag false, so every later Update checks again
                // until tutorials arrive.
                if (tutorialList.Count > 0)
                {
                    _tutorialsLoaded = true;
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
        /// boxId is not used. Opening the view only requests the tutorials, which arrive later
        /// through Update.
        /// </summary>
        public virtual void Init(string boxId)
        {
            ViewTutorialsCommandHandler();
        }

        private void ViewTutorialsCommandHandler()
        {
            Dispatch(FetchTutorials());
        }

        public static Message FetchTutorials()
        {
            return new Messages.FetchTutorials();
        }

        #region Fields

        private bool _tutorialsLoaded;
        private readonly IStore<AppState> _store;

        #endregion
    }
}
