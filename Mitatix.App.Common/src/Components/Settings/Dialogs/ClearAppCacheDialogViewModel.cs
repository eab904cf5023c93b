/*
 * Drives the clear-cache confirmation dialog. Confirming starts a loader whose action dispatches a
 * ClearAppCacheAction built from the file store and environment resolved from the container. Each
 * store Update then copies the clear operation's busy flag and error text into that loader.
 * Cancelling closes the dialog without dispatching anything.
 */
using System.Windows.Input;
using Mitatix.App.Common.Components.Settings.Actions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using static Mitatix.App.Common.Redux.DidChangeExtensions;

namespace Mitatix.App.Common.Components.Settings.Dialogs
{
    public class ClearAppCacheDialogViewModel : MvxComponent<AppState>
    {
        public LoaderViewModel ClearAppCacheIndicator { get; }

        public ClearAppCacheDialogViewModel(IStore<AppState> store) : base(store)
        {
            // The loader is given StartClearingAppCache as its action, and
            // ClearCacheCommandHandler triggers it through Start rather than calling that method
            // directly.
            ClearAppCacheIndicator = new LoaderViewModel(StartClearingAppCache);
        }

        private void StartClearingAppCache()
        {
            // Services are resolved at click time, not in the constructor, so the action receives
            // whatever implementations are registered when the user confirms.
            var mvxFileStore = Mvx.Resolve<IMvxFileStore>();
            var environment = Mvx.Resolve<IEnvironment>();
            Dispatch(new ClearAppCacheAction(mvxFileStore, environment));
        }

        protected override void Update(AppState state)
        {
            // The indicator is refreshed only when the status change differs from the last one
            // seen, so unrelated store updates leave it untouched.
            if (DidChange(state.SettingsState.ClearAppCache.LastStatusChange(nameof(state.SettingsState.ClearAppCache))))
            {
                ClearAppCacheIndicator.IsLoading = state.SettingsState.ClearAppCache.IsBusy;
                ClearAppCacheIndicator.ErrorMessage = state.SettingsState.ClearAppCache.ExceptionMessage();
            }
        }

        /// <summary>
        /// Gets clear cache command.
        /// </summary>
        public ICommand ClearCacheCommand
        {
            get { return new MvxCommand(ClearCacheCommandHandler); }
        }

        public ICommand CancelCommand
        {
            get { return new MvxCommand(CancelCommandHandler); }
        }

        private void ClearCacheCommandHandler()
        {
            ClearAppCacheIndicator.Start();
        }

        private void CancelCommandHandler()
        {
            Close(this);
        }
    }
}
