/*
 * Shows the QAQC load status of the current borehole in a view that stays open. Project and
 * borehole ids come from navigation when the view model is constructed. A load is requested in
 * Initialize, whenever Update sees a new borehole id, and with force through RefreshCommand.
 * Update copies busy, error and last-updated values from the borehole's state-update object into
 * bindable properties. It raises notifications only when that object's change marker differs from
 * the last one seen.
 */
using Mitatix.App.Common.Components.Masking.QualityAssurance.Actions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.ObjectModel;
using Mitatix.App.Common.Redux.Middleware;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance
{
    public class MaskQualityAssuranceViewModel : MvxComponent<AppState>, IActionableViewModel
    {
        private readonly IMvxViewModelLoader _viewModelLoader;
        private string _projectId;
        private string _boreholeId;

        /// <summary>
        /// A new command object is created each time the property is read, and each one forces a
        /// reload that skips the freshness check.
        /// </summary>
        public ICommand RefreshCommand => new MvxCommand(() =>
        {
            RefreshQualityAssurance(true);
        });


        public Action ActionsChanged { get; set; }
        public bool StaysOpen => true;

        public string Title => "QAQC";

        public bool IsDownloading { get; set; }
        public string ErrorMessage { get; set; }
        public bool HasError => ErrorMessage != null;
        public string LastUpdateDate { get; set; }

        public ObservableCollection<object> MainActions { get; } = new ObservableCollection<object>();
        public ObservableCollection<object> CollapsedActions { get; } = new ObservableCollection<object>();

        public MaskQualityAssuranceViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader) : base(store)
        {
            _viewModelLoader = viewModelLoader;
            _boreholeId = store.State.NavigationState.BoreholeId;
            // Only the borehole id is updated again later, in Update; the project id stays as
            // captured here.
            _projectId = store.State.NavigationState.ProjectId;
        }

        public override System.Threading.Tasks.Task Initialize()
        {
            RefreshQualityAssurance();
            return base.Initialize();
        }

        protected override void Update(AppState appState)
        {
            var state = appState.MaskingState;

            // The borehole is checked before reading state, so the load request for a new borehole
            // goes out before its state object is looked up.
            if (_boreholeId != appState.NavigationState.BoreholeId)
            {
                _boreholeId = appState.NavigationState.BoreholeId;

                RefreshQualityAssurance();
            }
          
            var stateUpdateObject = QualityAssuranceStateSelectors.GetBoreholeQAQCStateUpdateObject(state.QualityAssurance, _projectId, _boreholeId);

            // The key string identifies this check to DidChange, so the properties are copied and
            // raised only when LastUpdated returns something new.
            if (DidChange(
                DidChangeExtensions.LastUpdated(stateUpdateObject, "MaskQualityAssuranceViewModel.QualityAssurance.ChangedDate")
            ))
            {
                IsDownloading = stateUpdateObject.IsBusy;
                ErrorMessage = stateUpdateObject.ExceptionMessage();

                // Without a LastUpdated value the previous LastUpdateDate text is kept rather than
                // cleared.
                if (stateUpdateObject.LastUpdated != null)
                {
                    // The "t" format gives the short time for the current culture, such as 14:05
                    // or 2:05 PM.
                    LastUpdateDate =
                        stateUpdateObject.LastUpdated.Value.ToString("t",
                            System.Globalization.CultureInfo.CurrentCulture);
                }

                RaisePropertyChanged(() => IsDownloading);
                RaisePropertyChanged(() => ErrorMessage);
                RaisePropertyChanged(() => HasError);
                RaisePropertyChanged(() => LastUpdateDate);
            }            
        }


        private void RefreshQualityAssurance(bool force = false)
        {
            // With either id missing no load is requested, so the view keeps its current values.
            if (_boreholeId == null || _projectId == null)
            {
                return;
            }

            Dispatch(ActionCreator.LoadQualityAssuranceForBorehole(_projectId, _boreholeId, force));
        }
    }
}
