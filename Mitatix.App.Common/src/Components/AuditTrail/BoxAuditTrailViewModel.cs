/*
 * Backs the box audit trail dialog. Init stores the box id and dispatches a fetch. Each store
 * update rebuilds the status text and the log list from BoxAuditTrailState.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using IXTADOR.Shared.Services.AuditTrail;
using Mitatix.App.Common.Components.AuditTrail.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.AuditTrail
{
    public class BoxAuditTrailViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// Mirrors IsAuditTrailViewOpen from the state whenever that value is non-null.
        /// </summary>
        public bool ShowViewBoxEditHistory
        {
            get { return _showViewBoxEditHistory; }
            set
            {
                if (_showViewBoxEditHistory == value) { return; }

                _showViewBoxEditHistory = value;

                RaisePropertyChanged(() => ShowViewBoxEditHistory);
            }
        }
        private bool _showViewBoxEditHistory;

        public string BoxEditHistoryFetchInfo
        {
            get { return _boxEditHistoryFetchInfo; }
            set
            {
                if (_boxEditHistoryFetchInfo == value) { return; }

                _boxEditHistoryFetchInfo = value;

                RaisePropertyChanged(() => BoxEditHistoryFetchInfo);
            }
        }
        private string _boxEditHistoryFetchInfo;

        /// <summary>
        /// Each read builds a new MvxCommand that closes this view model.
        /// </summary>
        public ICommand CloseCommand => new MvxCommand(() => Close(this));

        private string _boxId;
        private string BoxId
        {
            get { return _boxId; }
            set
            {
                if (_boxId == value) { return; }

                _boxId = value;

                RaisePropertyChanged(() => BoxId);
            }
        }

        public ObservableCollection<IAuditLog> AuditLogs { get; } = new ObservableCollection<IAuditLog>();

        public BoxAuditTrailViewModel(IStore<AppState> store) : base(store)
        {
        }

        /// <summary>
        /// Called by MvvmCross with the "boxId" bundle value. It starts the fetch at once, so the
        /// state moves through Started and then Success or Failed.
        /// </summary>
        public virtual void Init(string boxId)
        {
            BoxId = boxId;
            ViewHistoryCommandHandler();
        }
        
        private void ViewHistoryCommandHandler()
        {
            Dispatch(ActionCreator.FetchBoxAuditHistory(BoxId));
        }

        /// <summary>
        /// The status text is worked out from scratch on every update. It starts as null, then
        /// takes the info message, then the error overrides it, then the log outcome overrides
        /// both. For example, on Started it is "Acquiring audit trail history for box". On Success
        /// with zero logs it is "No logs available for box". On failure with message "timeout" it
        /// is "Error: timeout".
        /// </summary>
        protected override void Update(AppState appState)
        {
            var auditState = appState.BoxAuditTrailState;
            // Remembers the text before recomputing it, so the check at the end can tell whether
            // the final value differs.
            var cachedBoxEditHistoryFetchInfo = BoxEditHistoryFetchInfo;
            // Going through the setter means each intermediate value also raises PropertyChanged
            // when it differs.
            BoxEditHistoryFetchInfo = null;

            if (auditState.IsAuditTrailViewOpen.HasValue)
            {
                ShowViewBoxEditHistory = auditState.IsAuditTrailViewOpen.Value;
                // Raised again without condition, so bindings refresh even when the value did not
                // change.
                RaisePropertyChanged(() => ShowViewBoxEditHistory);
            }

            if (auditState.AuditTrailFetchInfoMessage != null)
            {
                BoxEditHistoryFetchInfo = auditState.AuditTrailFetchInfoMessage;
            }
            if (auditState.AuditTrailFetchException != null)
            {
                BoxEditHistoryFetchInfo = "Error: " + auditState.AuditTrailFetchException.Message;
            }

            // Records whether the list was non-empty before it is rebuilt, to detect an empty or
            // non-empty flip.
            var cachedLogsMoreThanZero = AuditLogs.Count > 0;
            // The list is cleared and refilled on every update. The collection itself raises its
            // reset and add events.
            AuditLogs.Clear();
            if (auditState.AuditLogs != null)
            {
                foreach (var auditLog in auditState.AuditLogs)
                {
                    AuditLogs.Add(auditLog);
                }
                if (AuditLogs.Count == 0)
                {
                    // render a help text if the box has no logs
                    BoxEditHistoryFetchInfo = "No logs available for box";
                }
                else
                {
                    // Clears any info or error text once logs are present.
                    BoxEditHistoryFetchInfo = null;
                }
            }

            // True only when emptiness flips. For example, 0 logs before and 5 after gives true,
            // while 5 before and 7 after gives false.
            var logsUpdated = AuditLogs.Count > 0 != cachedLogsMoreThanZero;
            if (logsUpdated)
            {
                RaisePropertyChanged(() => AuditLogs);
            }

            var fetchUpdated = cachedBoxEditHistoryFetchInfo != BoxEditHistoryFetchInfo;
            if (fetchUpdated)
            {
                RaisePropertyChanged(() => BoxEditHistoryFetchInfo);
            }
        }
    }
}
