/*
 * Backs the report settings side panel. Each Update copies the project and borehole ids from the
 * navigation state and looks up that borehole's report whose settings are requested. It exposes
 * that report as ViewModel for the panel. DoneCommand leaves full screen and dispatches a
 * CloseReportSettingsMessage carrying the ids and the report. FullScreenCommand and IsFullScreen
 * share a stored callback, which runs whenever the full-screen flag changes or the requested
 * report goes away. A static field points at the instance most recently constructed or resumed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows.Input;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.SidePanels
{
    public class ReportSettingsSidePanelViewModel : MvxComponent<AppState>, IActionableViewModel, IFullscreenableViewModel
    {
        /// <summary>
        /// Set by the constructor and OnResume and nulled by OnClose, so GetCurrent returns null
        /// once the last shown panel closes, even if another instance was constructed earlier.
        /// </summary>
        private static ReportSettingsSidePanelViewModel _instance;

        public static ReportSettingsSidePanelViewModel GetCurrent()
        {
            return _instance;
        }
        public ReportConfigurationMenuViewModel MenuViewModel { get;  } = new ReportConfigurationMenuViewModel();
        private string _projectId;
        private string _boreholeId;
        private BaseReportViewModel _viewModel;
        private Action _actionsChanged;
        public ObservableCollection<object> MainActions { get; } = new ObservableCollection<object>();
        public ObservableCollection<object> CollapsedActions { get; } = new ObservableCollection<object>();

        public ReportSettingsSidePanelViewModel(IStore<AppState> store) : base(store)
        {
            _instance = this;
        }

        public override void OnResume()
        {
            base.OnResume();
            _instance = this;
        }

        public override void OnClose()
        {
            base.OnClose();
            // Clearing ViewModel through its setter, not the field, lets the previous report's
            // linked depth report refresh its linked-in-settings state before the panel goes away.
            ViewModel = null;
            _instance = null;
        }

        public string ProjectId
        {
            get => _projectId;
            set
            {
                if (string.Equals(_projectId, value, StringComparison.Ordinal)) return;
                _projectId = value;
                // DoneCommand builds a new command on every read, so announcing it lets bindings
                // pick up a fresh instance after an id changes.
                RaisePropertyChanged(() => DoneCommand);
                RaisePropertyChanged(() => ProjectId);
            }
        }

        public string BoreholeId
        {
            get => _boreholeId;
            set
            {
                if (string.Equals(_boreholeId, value, StringComparison.Ordinal)) return;
                _boreholeId = value;
                RaisePropertyChanged(() => DoneCommand);
                RaisePropertyChanged(() => BoreholeId);
            }
        }

        public BaseReportViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                if (object.Equals(_viewModel, value))
                    return;
                // The selected linkable depth report of both the incoming and the outgoing report
                // is told to re-raise its linked-in-settings property, so the report leaving the
                // panel and the one entering it both update.
                var previous = _viewModel;
                _viewModel = value;
                RaisePropertyChanged(()=>IsChipReport);
                RaisePropertyChanged(() => DoneCommand);
                RaisePropertyChanged(() => ViewModel);
                _viewModel?.SelectedLinkableDepthReport?.ViewModel?.RaiseIsLinkedInReportSettingsOpenPropertyChanged();
                previous?.SelectedLinkableDepthReport?.ViewModel?.RaiseIsLinkedInReportSettingsOpenPropertyChanged();
                RaisePropertyChanged(() => ViewModel);
                RaisePropertyChanged(() => IsChipReport);
            }
        }

        /// <summary>
        /// False when no report is set, because the null-propagated comparison only matches true.
        /// </summary>
        public bool IsChipReport => ViewModel?.IsChipReport == true;

        /// <summary>
        /// For when the current configuration panel adds or subtracts actions
        /// </summary>
        public Action ActionsChanged
        {
            get => _actionsChanged;
            set
            {
                if (Equals(_actionsChanged, value))
                    return;
                _actionsChanged = value;
                RaisePropertyChanged(() => ActionsChanged);
            }
        }

        public bool StaysOpen => false;

        private bool _isFullScreen;

        public bool IsFullScreen
        {
            get => _isFullScreen;
            set {
                if (_isFullScreen == value) return;
                _isFullScreen = value;
                RaisePropertyChanged(() => IsFullScreen);
                RaisePropertyChanged(() => IsFullScreen);
                // Runs the callback stored by FullScreenCommand on every actual change of the
                // flag, whether entering or leaving full screen.
                _doneCallback?.Invoke();
            }
        }

        private Action _doneCallback;
        /// <summary>
        /// The flag is set before the new callback is stored, so entering full screen invokes any
        /// callback stored earlier, not the one passed in. The passed callback runs on the next
        /// change, such as DoneCommand setting the flag back to false.
        /// </summary>
        public ICommand FullScreenCommand => new MvxCommand<Action>(callback =>
        {
            IsFullScreen = true;
            _doneCallback = callback;
            
        });

        public ICommand DoneCommand => new MvxCommand(() =>
        {
            IsFullScreen = false;
            Dispatch(new CloseReportSettingsMessage(ProjectId,
                BoreholeId, ViewModel));
        });

        protected override void Update(AppState state)
        {
            ProjectId = state.NavigationState.ProjectId;
            BoreholeId = state.NavigationState.BoreholeId;
            // The as-cast yields null both when the borehole is not found and when the requested
            // settings object is not a BaseReportViewModel; either way the stored callback is
            // invoked.
            ViewModel = AppStateSelectors.GetBorehole(state, ProjectId, BoreholeId)?.Reports.ShowReportSettings.Object as BaseReportViewModel;           
            if (ViewModel == null)
            {
                _doneCallback?.Invoke();
            }
        }
    }
}
