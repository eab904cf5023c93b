/*
 * Wraps a WebsiteViewModel as a child and adds a title and a close command for the website screen.
 * The title follows the website state's title and falls back to "Tutorials".
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.Website
{
    public class WebsiteWithCloseViewModel: MvxComponent<AppState>
    {
        private WebsiteViewModel _websiteViewModel;
        public WebsiteViewModel WebsiteViewModel
        {
            get { return _websiteViewModel; }
            private set
            {
                if (Equals(_websiteViewModel, value))
                {
                    return;
                }
                _websiteViewModel = value;
                RaisePropertyChanged(()=>WebsiteViewModel);
            }
        }

        public WebsiteWithCloseViewModel(IStore<AppState> store) : base(store)
        {
            // Created from the same store, so the embedded page follows the same website state.
            WebsiteViewModel = new WebsiteViewModel(store);
            AddChild(WebsiteViewModel);
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (String.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                RaisePropertyChanged(()=>Title);
            }
        }

        protected override void Update(AppState state)
        {
            // A navigation with no title, for which the reducer stores null, shows "Tutorials".
            Title = state.WebsiteState.Title ?? "Tutorials";
        }

        /// <summary>
        /// Expression-bodied, so each read of the property builds a new command.
        /// </summary>
        public ICommand HomeCommand => new MvxCommand(Home);

        private void Home()
        {
            // Home closes this screen rather than navigating the embedded page.
            Close(this);
        }
    }
}
