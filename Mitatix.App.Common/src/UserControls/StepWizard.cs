/*
 * Hosts a wizard in which a single step at a time is attached as a child component of the wizard.
 * Setting SelectedStep detaches the old step, announces null, then attaches and announces the new
 * one. The GetViewModel helpers put their init values into an MvxBundle and load the requested
 * view model through the injected loader. Cancelling raises OnCancel and then closes the wizard.
 */
namespace Mitatix.App.Common.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq.Expressions;
    using System.Windows.Input;
    using Mitatix.App.Common.Redux;
    using MvvmCross.Core.ViewModels;
    using Mitatix.App.Common.Components;

    public abstract class StepWizard : MvxComponent<AppState>
    {
        public event Action OnCancel;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private IStep _selected;

        /// <summary>
        /// The collection object itself is fixed; its contents change in place, so bindings receive
        /// the collection's change events.
        /// </summary>
        public ObservableCollection<IStep> StepsSource { get; } = new ObservableCollection<IStep>();
        
        
        protected StepWizard(IStore<AppState> store, IMvxViewModelLoader viewModelLoader) : base(store)
        {
            this._viewModelLoader = viewModelLoader;
        }

        /// <summary>
        /// Each read builds a fresh MvxCommand that wraps HandleCancel.
        /// </summary>
        public ICommand CancelCommand => new MvxCommand(this.HandleCancel);

        public virtual IStep SelectedStep
        {
            get => this._selected;
            set
            {
                if (this._selected == value)
                {
                    return;
                }

                // Remove child from collection
                if (this._selected != null)
                {
                    this.RemoveChild(this._selected);
                    this._selected = null;
                    this.RaisePropertyChanged(() => this.SelectedStep);

                    // This is here to allow the view to clear out any UI associated with the previous IStep.
                }

                this._selected = value;
                // Raised again after AddChild below, so listeners that react to the last
                // notification see the new step already attached.
                this.RaisePropertyChanged(() => this.SelectedStep);

                if (this._selected != null)
                {
                    this.AddChild(this._selected);
                }

                this.RaisePropertyChanged(() => this.SelectedStep);
            }
        }

        /// <summary>
        /// The "as" cast returns null when the loader produces something other than TViewModel.
        /// </summary>
        protected TViewModel GetViewModel<TViewModel>(string projectId, string boreholeId)
            where TViewModel : class, IMvxViewModel
        {
            var bundle = new MvxBundle(new Dictionary<string, string>()
            {
                { "projectId", projectId }, { "boreholeId", boreholeId }
            });

            var viewModelRequest = new MvxViewModelRequest<TViewModel>(bundle, null);

            return this._viewModelLoader.LoadViewModel(viewModelRequest, null) as TViewModel;
        }

        protected TViewModel GetViewModel<TViewModel>(string projectId)
            where TViewModel : class, IMvxViewModel
        {
            var bundle = new MvxBundle(new Dictionary<string, string>()
            {
                { "projectId", projectId }
            });

            var viewModelRequest = new MvxViewModelRequest<TViewModel>(bundle, null);

            return this._viewModelLoader.LoadViewModel(viewModelRequest, null) as TViewModel;
        }

        protected TViewModel GetViewModel<TViewModel>(Dictionary<string, string> initDictionary)
            where TViewModel : class, IMvxViewModel
        {
            var bundle = new MvxBundle(initDictionary);

            var viewModelRequest = new MvxViewModelRequest<TViewModel>(bundle, null);

            return this._viewModelLoader.LoadViewModel(viewModelRequest, null) as TViewModel;
        }

        /// <summary>
        /// OnCancel listeners run before Close, while the wizard is still open.
        /// </summary>
        private void HandleCancel()
        {
            this.OnCancel?.Invoke();
            this.Close(this);
        }
    }
}
