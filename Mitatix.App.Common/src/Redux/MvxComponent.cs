using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Redux
{
    /// <summary>
    /// A viewmodel component that automatically pushes updates from an IStore instance.
    /// This component also makes it easier to trigger redux messages from within itself
    /// or child viewmodels of itself, since it also implements the Dispatch function.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class MvxComponent<T> : MvxViewModel, IPausable, IDispatcher
    {
        /// <summary>
        /// View model that receives store updates only while active and forwards pause, resume and
        /// close to its children.
        /// </summary>
        private readonly IStore<T> _store;
        private Action _unsubscribe;
        private bool _isActive;

        private readonly IList<IPausable> _children = new List<IPausable>();
        private readonly IDictionary<string, DateTime?> _changedDates = new Dictionary<string, DateTime?>();

        protected MvxComponent(IStore<T> store)
        {
            _store = store;
        }

        protected IStore<T> Store => _store;

        private void UpdateInternal(T state)
        {
            // Updates arriving while paused are dropped; nothing replays them on resume.
            if (_isActive) {
                Update(state);
            }
        }

        protected abstract void Update(T state);

        public virtual void Dispatch(Message message) {
            _store.Dispatch(message);
        }

        /// <summary>
        /// If any of these represent an update, this will return true
        /// This could represent anything from a lastUpdate property changin
        ///  to some state in some object changing.
        /// </summary>
        /// <param name="dateTime">The current date of the tracked state</param>
        /// <param name="key">The key the date is tracked under</param>
        /// <returns>If the passed state has changed</returns>
        protected bool DidChange(DateTime? dateTime, [CallerMemberName]string key = "UniqueKey")
        {
            // An unseen key reads as null, so a first call with a null date reports no change
            // while a non-null date reports one.
            _changedDates.TryGetValue(key, out var existingDateTime);
            var hasChanged = existingDateTime != dateTime;
            // Stores the new date even when unchanged, so every call moves the baseline.
            _changedDates[key] = dateTime;
            return hasChanged;
        }

        protected bool DidChange(params KeyValuePair<string, DateTime?>[] list)
        {
            var hasChanged = false;
            // Uses |= instead of Any so every key's baseline is updated, not only those before the
            // first change.
            foreach (var arg in list)
            {
                hasChanged |= DidChange(arg.Value, arg.Key);
            }

            return hasChanged;
        }

        public virtual void AddChild(IPausable child) {
            _children.Add(child);

            // A child added while active is resumed at once so it matches the parent's state.
            if (_isActive) {
                child.OnResume();
            }
        }

        public virtual bool HasChild(IPausable child) {
            return _children.Contains(child);
        }

        public virtual void RemoveChild(IPausable child) {
            if (_isActive) {
                child.OnPause();
                child.OnClose();
            }

            _children.Remove(child);
        }

        public virtual void OnClose() {
            _isActive = false;
            Unsubscribe();

            // Iterates a copy so children can remove themselves during the callback.
            foreach (var child in _children.ToList()) {
                child.OnClose();
            }
        }

        public virtual void OnPause() {
            _isActive = false;
            Unsubscribe();

            foreach (var child in _children.ToList()) {
                child.OnPause();
            }
        }

        public virtual void OnResume() {
            // Guards against subscribing twice when resumed repeatedly.
            if (_isActive)
                return;

            _isActive = true;
            _unsubscribe = _store.Subscribe(UpdateInternal);

            if (_isActive) {
                foreach (var child in _children.ToList()) {
                    child.OnResume();
                }
            }
            else {
                Unsubscribe();
            }
        }

        private void Unsubscribe() {
            _unsubscribe?.Invoke();
            _unsubscribe = null;
        }

        public void ShowDialog(IMvxViewModel viewModel) {
            var dialogHint = new MvxDialogHint(viewModel);
            ChangePresentation(dialogHint);
        }

        /// <summary>
        /// Finalizer unsubscribes in case OnPause or OnClose was never called.
        /// </summary>
        ~MvxComponent() {
            Unsubscribe();
        }
    }
}
