/*
 * Works like the general report settings panel, but for segment reports. Update reads the project
 * and borehole ids from the navigation state and accepts the borehole's requested settings object
 * only when it is a SegmentReportViewModel. DoneCommand leaves full screen and dispatches a
 * CloseReportSettingsMessage with the ids and the report. FullScreenCommand stores a callback that
 * runs on each full-screen flag change and also when no segment report is requested. A static
 * field tracks the latest constructed or resumed instance until a panel closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.SidePanels
{
    public class SegmentReportSettingsSidePanelViewModel : MvxComponent<AppState>, IActionableViewModel, IFullscreenableViewModel
    {
        /// <summary>
        /// Replaced on each construction and resume and nulled on close, so GetCurrent can return
        /// null while other instances still exist.
        /// </summary>
        private static SegmentReportSettingsSidePanelViewModel _instance;

        public static SegmentReportSettingsSidePanelViewModel GetCurrent()
        {
            return _instance;
        }
        private string _projectId;
        private string _boreholeId;
        private SegmentReportViewModel _viewModel;
        private Action _actionsChanged;
        private bool _isFullScreen;
        public ObservableCollection<object> MainActions { get; } = new ObservableCollection<object>();
        public ObservableCollection<object> CollapsedActions { get; } = new ObservableCollection<object>();
        private Action _doneCallback;

        public SegmentReportSettingsSidePanelViewModel(IStore<AppState> store) : base(store)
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
            // Clearing the report through the setter raises its property changes, so bound views
            // drop the report before the static reference is cleared.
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

        public SegmentReportViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                // Reference comparison: assigning the same instance raises nothing, so bindings
                // refresh only when a different report object arrives.
                if (_viewModel == value) return;
                _viewModel = value;
                RaisePropertyChanged(() => DoneCommand);
                RaisePropertyChanged(() => ViewModel);
                RaisePropertyChanged(() => ViewModel);
            }
        }

        /// <summary>
        ///     For when the current configuration panel adds or subtracts actions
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

        public bool IsFullScreen
        {
            get => _isFullScreen;
            set
            {
                if (_isFullScreen == value) return;
                _isFullScreen = value;
                RaisePropertyChanged(() => IsFullScreen);
                RaisePropertyChanged(() => IsFullScreen);
                // Runs on every actual flag change, so the callback from FullScreenCommand fires
                // again when DoneCommand sets the flag back to false.
                _doneCallback?.Invoke();
            }
        }

        public ICommand FullScreenCommand => new MvxCommand<Action>(callback =>
        {
            // Setting the flag first runs any previously stored callback; the callback passed here
            // is kept for the next change.
            IsFullScreen = true;
            _doneCallback = callback;
        });

        public ICommand DoneCommand => new MvxCommand(() =>
        {
            IsFullScreen = false;
            Dispatch(new CloseReportSettingsMessage(ProjectId, BoreholeId, ViewModel));
        });

        protected override void Update(AppState state)
        {
            ProjectId = state.NavigationState.ProjectId;
            BoreholeId = state.NavigationState.BoreholeId;
            // A missing borehole, or a requested object of another report type, leaves ViewModel
            // null and invokes the stored callback.
            ViewModel = AppStateSelectors.GetBorehole(state, ProjectId, BoreholeId)?.Reports.ShowReportSettings.Object as SegmentReportViewModel;
            if (ViewModel == null)
            { 
                _doneCallback?.Invoke();
            }
        }
    }
}
