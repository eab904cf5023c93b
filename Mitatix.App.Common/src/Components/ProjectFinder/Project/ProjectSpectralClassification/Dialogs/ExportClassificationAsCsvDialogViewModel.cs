/*
 * Shows the progress and result of exporting a project's classification data as CSV, then closes
 * itself after a short countdown. Init stores the project id and starts Saver, which wraps the
 * dispatch of the export action. Each store Update mirrors the export's busy and error state onto
 * Saver. Once the export is neither busy nor failed, Update shows the result and starts a
 * one-second timer whose ticks count down and finally close the dialog.
 */
using System;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Dialogs
{
    internal class ExportClassificationAsCsvDialogViewModel : MvxComponent<AppState>
    {
        private string _projectId;
        public ICommand CloseCommand
        {
            get { return new MvxCommand(CloseHandler); }
        }

        public LoaderViewModel Saver { get; }
        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                {
                    return;
                }
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }
        
        private string _closeMessage = "Close";

        public string CloseMessage
        {
            get { return _closeMessage; }
            private set
            {
                if (string.Equals(_closeMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _closeMessage = value;
                RaisePropertyChanged(() => CloseMessage);
            }
        }

        /// <summary>
        /// Ticks left before closing: starting at 4, the label reads "Closing in 3s", then 2, 1 and
        /// 0, and the dialog closes on the fourth tick, about four seconds after the timer starts.
        /// </summary>
        private volatile int countToClose = 4;
        private System.Windows.Threading.DispatcherTimer closeTimer;

        public ExportClassificationAsCsvDialogViewModel(IStore<AppState> store) : base(store)
        {
            Saver = new LoaderViewModel(StartExportData);
            Saver.LoadingMessage = "Exporting csv data";
            closeTimer = new System.Windows.Threading.DispatcherTimer();
            closeTimer.Tick += CloseTimer_Tick;
            closeTimer.Interval = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// Detaches the tick handler when the object is finalised.
        /// </summary>
        ~ExportClassificationAsCsvDialogViewModel()
        {
            closeTimer.Tick -= CloseTimer_Tick;
        }

        /// <summary>
        /// Stops the timer before closing, so no later tick decrements the counter past zero.
        /// </summary>
        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            countToClose--;
            CloseMessage = $"Closing in {countToClose}s";
            RaisePropertyChanged(() => CloseMessage);
            if (countToClose == 0)
            {
                closeTimer.Stop();
                Close(this);
            }
        }

        public void Init(string projectId)
        {
            _projectId = projectId;
            Saver.Start();
        }

        private void CloseHandler()
        {
            Close(this);
        }

        private void StartExportData()
        {
            Dispatch(ActionCreator.ExportClassificationDataAsCsv(_projectId));
        }

        protected override void Update(AppState appState)
        {
            ProjectState project = AppStateSelectors.GetProject(appState, _projectId);
            // The project may be missing from the store; nothing is updated until it is present.
            if (project == null)
            {
                return;
            }
            var spectralClassificationState = project.SpectralClassification;

            UpdateObject<string> state = spectralClassificationState.ExportClassification;
            Saver.ErrorMessage = state.Exception?.Message;
            Saver.IsLoading = state.IsBusy;
            // Treats "neither busy nor failed" as finished: the message shows state.Object after
            // "Export done: ", and the countdown timer starts.
            if (state.Exception == null && !state.IsBusy)
            {
                Message = "Export done: " + state.Object;
                CloseIn3Seconds();
            }
            else
            {
                // While the export is busy or after an error, no result message is shown.
                Message = null;
            }

            RaisePropertyChanged(() => Message);
        }

        private void CloseIn3Seconds()
        {
            closeTimer.Start();
        }
    }
}
