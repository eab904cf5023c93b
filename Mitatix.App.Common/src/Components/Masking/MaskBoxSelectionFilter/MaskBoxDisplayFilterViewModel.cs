/*
 * View model for the filter picker, which reads its data from the store and not from its own
 * setters. Initialize dispatches the load request, and setting SelectedFilter only dispatches a
 * change request. The displayed values follow later, when Update sees new timestamps in the filter
 * state and copies the filter list and the selection across. Update also opens a message dialog
 * once for each new exception stored in that state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Actions;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter
{
    public class MaskBoxDisplayFilterViewModel : MvxComponent<AppState>, IActionableViewModel
    {
        /// <summary>
        /// Used only to create the view model for the error dialog.
        /// </summary>
        private readonly IMvxViewModelLoader _viewModelLoader;
        /// <summary>
        /// Local copy of the store's selection, written only by Update, so the binding shows the
        /// confirmed state.
        /// </summary>
        private BoxDisplayFilter _selectedFilter;
        /// <summary>
        /// The exception already shown in a dialog, kept so the same error is not shown again on
        /// later updates.
        /// </summary>
        private Exception _shownException;

        public MaskBoxDisplayFilterViewModel(
            IStore<AppState> store,
            IMvxViewModelLoader viewModelLoader)
            : base(store)
        {
            _viewModelLoader = viewModelLoader;
        }

        public bool StaysOpen => true;

        public Action ActionsChanged { get; set; }

        public string Title => "Filter";

        public ObservableCollection<object> MainActions { get; } = new ObservableCollection<object>();

        public ObservableCollection<object> CollapsedActions { get; } = new ObservableCollection<object>();

        public MvxObservableCollection<BoxDisplayFilter> Filters { get; } = new MvxObservableCollection<BoxDisplayFilter>();

        public override async Task Initialize()
        {
            // Requests the filter list; the result reaches this view model through Update, not as
            // a return value.
            Dispatch(ActionCreator.LoadFilters());
            await base.Initialize();
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        public BoxDisplayFilter SelectedFilter
        {
            get => _selectedFilter;
            // The setter does not touch _selectedFilter, so the getter returns the previous filter
            // until the store records the change.
            set => Dispatch(ActionCreator.ChangeSelectedFilterMessage(value));
        }

        protected override void Update(AppState appState)
        {
            MaskBoxDisplayFilterState vmState = appState.MaskingState.BoxDisplayFilterState;

            // The key string keeps the tracking of this timestamp separate from the selection
            // timestamp below.
            if (DidChange(vmState.FiltersChangedDate, nameof(MaskBoxDisplayFilterViewModel) + "." + nameof(vmState.FiltersChangedDate)))
            {
                // Removals are collected first, because removing items from Filters while
                // enumerating it would throw.
                List<BoxDisplayFilter> filtersToRemove = new List<BoxDisplayFilter>();
                foreach (var existingFilter in this.Filters)
                {
                    // Runs before the null check below, so null state Filters removes every
                    // existing entry.
                    if (vmState.Filters == null || !vmState.Filters.Contains(existingFilter))
                    {
                        filtersToRemove.Add(existingFilter);
                    }
                }

                foreach (BoxDisplayFilter filterToRemove in filtersToRemove)
                {
                    this.Filters.Remove(filterToRemove);
                }

                if (vmState.Filters != null)
                {
                    // Only filters that are not already present are added, so existing entries
                    // keep their position and new ones are appended in state order.
                    foreach (var filter in vmState.Filters)
                    {
                        if (!this.Filters.Contains(filter))
                        {
                            this.Filters.Add(filter);
                        }
                    }
                }
            }


            if (DidChange(vmState.SelectedFilterChangedDate, nameof(MaskBoxDisplayFilterViewModel) + "." + nameof(vmState.SelectedFilterChangedDate)))
            {
                _selectedFilter = vmState.SelectedFilter;
                // Raised by hand, because the backing field is set directly and not through the
                // setter.
                RaisePropertyChanged(() => this.SelectedFilter);
            }

            // Checked on every state update, not by timestamp; a persisting error raises the
            // dialog only once.
            if (vmState.HasError && vmState.Exception != _shownException)
            {
                // Builds a new MessageDialogViewModel through the loader and presents it with a
                // dialog hint that carries the exception's message.
                var dialog = (MessageDialogViewModel)_viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(MessageDialogViewModel), null, null), null);

                dialog.Title = $"Unable to load filter dependencies";
                dialog.Message = vmState.Exception.Message;

                var hint = new MvxDialogHint(dialog);
                this.ChangePresentation(hint);
            }

            // Cleared when no error is stored, so an exception that is stored again after a new
            // change attempt is shown again.
            _shownException = vmState.HasError ? vmState.Exception : null;
        }
    }
}
