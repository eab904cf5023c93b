/*
 * Exposes bindable flags describing the state of an application update, recomputed from the app
 * state each time Update runs. Update first clears every flag and then sets at most one of them,
 * picked by priority: downloaded, first launch after an update, error, downloading, and finally
 * available. Every flag setter notifies HasStatus as well as its own name, so a view bound to
 * HasStatus follows any flag change.
 */
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Update;
using System.ComponentModel;

namespace Mitatix.App.Common.UserControls
{
    public class UpdateIndicatorControlProperties : INotifyPropertyChanged, IUpdateIndicatorControlProperties
    {
        private bool _isUpdateDownloading;
        private bool _isUpdateAvailable;
        private bool _isUpdateDownloaded;
        private bool _isUpdateInstalling;
        private bool _isUpdateSuccess;
        private bool _isUpdateError;


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without subscribers, PropertyChanged is null and the call does nothing.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The backing fields already default to false, so these assignments raise no
        /// notifications.
        /// </summary>
        public UpdateIndicatorControlProperties()
        {
            this.IsUpdateDownloading = false;
            this.IsUpdateAvailable = false;
            this.IsUpdateDownloaded = false;
            this.IsUpdateInstalling = false;
            this.IsUpdateSuccess = false;
            this.IsUpdateError = false;
        }

        /// <summary>
        /// A flag that stays true across two updates still goes false here and true again in
        /// UpdateProperties, so listeners see two changes.
        /// </summary>
        private void ClearProperties()
        {
            this.IsUpdateDownloading = false;
            this.IsUpdateAvailable = false;
            this.IsUpdateDownloaded = false;
            this.IsUpdateInstalling = false;
            this.IsUpdateSuccess = false;
            this.IsUpdateError = false;
        }

        /// <summary>
        /// HasStatus is raised once more at the end even when no flag actually changed.
        /// </summary>
        public void Update(AppState appState)
        {
            UpdateState updateState = appState.UpdateState;
            this.ClearProperties();
            this.UpdateProperties(updateState);
            this.NotifyPropertyChanged(nameof(this.HasStatus));
        }

        /// <summary>
        /// The early returns enforce the priority: with both ApplyUpdate.Object and
        /// ApplyUpdate.Exception set, only IsUpdateDownloaded becomes true. A null
        /// IsFirstLaunchAfterUpdate counts as false.
        /// </summary>
        private void UpdateProperties(UpdateState updateState)
        {
            this.IsUpdateDownloaded = updateState.ApplyUpdate.Object != null;
            if (this.IsUpdateDownloaded)
            {
                return;
            }

            this.IsUpdateSuccess = updateState.IsFirstLaunchAfterUpdate ?? false;
            if (this.IsUpdateSuccess)
            {
                return;
            }

            this.IsUpdateError = updateState.ApplyUpdate.Exception != null;
            if (this.IsUpdateError)
            {
                return;
            }

            this.IsUpdateDownloading = updateState.ApplyUpdate.IsBusy;
            if (this.IsUpdateDownloading)
            {
                return;
            }

            // Reached only when none of the higher-priority states applies; a null
            // UpdateAvailable.Object gives false.
            this.IsUpdateAvailable = updateState.UpdateAvailable.Object?.UpdateAvailable ?? false;
        }

        /// <summary>
        /// Computed from the flags with no backing field of its own; each flag setter raises it so
        /// bindings re-read it.
        /// </summary>
        public bool HasStatus
        {
            get => this.IsUpdateAvailable || this.IsUpdateDownloading || this.IsUpdateDownloaded || this.IsUpdateInstalling || this.IsUpdateSuccess || this.IsUpdateError;
        }

        /// <summary>
        /// All flag setters follow this pattern: they do nothing when the value is unchanged, and
        /// otherwise store it and notify HasStatus before the flag's own name.
        /// </summary>
        public bool IsUpdateDownloading
        {
            get
            {
                return _isUpdateDownloading;
            }
            set
            {
                if (_isUpdateDownloading != value)
                {
                    _isUpdateDownloading = value;
                    this.NotifyPropertyChanged(nameof(this.HasStatus));
                    NotifyPropertyChanged("IsUpdateDownloading");
                }
            }
        }

        public bool IsUpdateAvailable
        {
            get
            {
                return _isUpdateAvailable;
            }
            set
            {
                if (_isUpdateAvailable != value)
                {
                    _isUpdateAvailable = value;
                    this.NotifyPropertyChanged(nameof(this.HasStatus));
                    NotifyPropertyChanged("IsUpdateAvailable");
                }
            }
        }

        public bool IsUpdateDownloaded
        {
            get
            {
                return _isUpdateDownloaded;
            }
            set
            {
                if (_isUpdateDownloaded != value)
                {
                    _isUpdateDownloaded = value;
                    this.NotifyPropertyChanged(nameof(this.HasStatus));
                    NotifyPropertyChanged("IsUpdateDownloaded");
                }
            }
        }

        /// <summary>
        /// Update never sets this flag to true, only clears it; a true value set through this
        /// public setter lasts until the next Update.
        /// </summary>
        public bool IsUpdateInstalling
        {
            get
            {
                return _isUpdateInstalling;
            }
            set
            {
                if (_isUpdateInstalling != value)
                {
                    _isUpdateInstalling = value;
                    this.NotifyPropertyChanged(nameof(this.HasStatus));
                    NotifyPropertyChanged("IsUpdateInstalling");
                }
            }
        }

        public bool IsUpdateSuccess
        {
            get
            {
                return _isUpdateSuccess;
            }
            set
            {
                if (_isUpdateSuccess != value)
                {
                    _isUpdateSuccess = value;
                    this.NotifyPropertyChanged(nameof(this.HasStatus));
                    NotifyPropertyChanged("IsUpdateSuccess");
                }
            }
        }

        public bool IsUpdateError
        {
            get
            {
                return _isUpdateError;
            }
            set
            {
                if (_isUpdateError != value)
                {
                    _isUpdateError = value;
                    this.NotifyPropertyChanged(nameof(this.HasStatus));
                    NotifyPropertyChanged("IsUpdateError");
                }
            }
        }
    }
}
