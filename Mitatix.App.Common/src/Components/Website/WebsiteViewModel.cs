/*
 * Mirrors the website slice into bindable URL and debug-visibility properties that start at
 * about:blank and false. Each property setter raises a change only when the value differs.
 */
using System;
using System.Linq.Expressions;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Website
{
    public class WebsiteViewModel: MvxComponent<AppState>
    {
        private bool _canShowDebug;

        public WebsiteViewModel(IStore<AppState> store) : base(store)
        {
        }

        public bool CanShowDebug
        {
            get { return _canShowDebug; }
            private set
            {
                if (_canShowDebug == value) return;
                _canShowDebug = value;
                RaisePropertyChanged(()=>CanShowDebug);
            }
        }

        private string _navigationUrl = "about:blank";
        public string NavigationUrl
        {
            get { return _navigationUrl; }
            private set
            {
                if (String.Equals(_navigationUrl, value, StringComparison.Ordinal))
                    return;
                _navigationUrl = value;
                RaisePropertyChanged(()=>NavigationUrl);
            }
        }

        protected override void Update(AppState state)
        {
            if (NavigationUrl != state.WebsiteState.Url)
            {
                NavigationUrl = state.WebsiteState.Url;
            }
            // Debug shows only if this navigation does not force hiding and the preview setting is
            // exactly true; false or null hides it.
            CanShowDebug = !state.WebsiteState.ForceHideDebug && (state.SettingsState.ShowPreviewOptions == true);
        }

        /// <summary>
        /// Public entry point to the protected Update, for callers that need to push a state in
        /// directly.
        /// </summary>
        public void UpdateProxy(AppState state)
        {
            Update(state);
        }

        /// <summary>
        /// Assigning the same URL again would be ignored by the setter. Going through about:blank
        /// raises two changes, so a bound view loads the current URL afresh.
        /// </summary>
        public void ReloadWebpage()
        {
            var currentUrl = _navigationUrl;
            NavigationUrl = "about:blank";
            NavigationUrl = currentUrl;
        }
    }
}
