/*
 * View model for the masking entry on the reports screen. It dispatches the report fetch on every
 * resume and through its loader callback, and it dispatches the email request with the currently
 * chosen date range. On each store update it passes the LastEdited values of the two network items
 * to DidChange and refreshes only the matching part. A refreshed report rebuilds the Incomplete
 * and Rejected box lists. A refreshed email item that is no longer fetching shows an OK dialog,
 * and accepting that dialog dispatches the clear message. CanShowReport decides from
 * service-provider and project masking permissions whether the entry is offered.
 */
using System;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.ImageMaskProduct.Report.DataTransferObjects;
using Mitatix.App.Common.Components.Reports.Actions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using IXTADOR.Shared.Services.General;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.Reports.ReportItems
{
    public class MaskerReportViewModel : ReportItem
    {
        /// <summary>
        /// Kept to read State directly in HasMaskingEditingRights, outside of Update.
        /// </summary>
        private IStore<AppState> _store;

        public LoaderViewModel Loader { get; }

        private IMvxViewModelLoader _viewModelLoader;

        public override string Icon { get; } = "ViewDashboard";
        public override string Title { get; } = "Masking";
        public override string Description { get; } = "Your masking reports";

        public ObservableCollection<BoxDisplayModel> Rejected { get; } = new ObservableCollection<BoxDisplayModel>();
        public ObservableCollection<BoxDisplayModel> Incomplete { get; } = new ObservableCollection<BoxDisplayModel>();

        /// <summary>
        /// The default email range is the 30 days before construction, read from the local clock
        /// once when the view model is created.
        /// </summary>
        DateTime _fromEmailDate = DateTime.Now - TimeSpan.FromDays(30);
        DateTime _toEmailDate = DateTime.Now;

        bool _isEmailingReports;

        public MaskerReportViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader) : base(store)
        {
            _store = store;
            _viewModelLoader = viewModelLoader;

            // LoadUserMaskingReport is the loader's load callback, so the loader can start the
            // same fetch that OnResume starts.
            Loader = new LoaderViewModel(LoadUserMaskingReport)
            {
                LoadingMessage = "Loading Masking Reports...",
                NoResultsMessage = "You do not have a masking report."
            };
        }

        void LoadUserMaskingReport()
        {
            Dispatch(ActionCreator.GetUserMaskingReport());
        }

        public override void OnResume()
        {
            // Since other users can change your current report, we should refresh every time.
            LoadUserMaskingReport();

            base.OnResume();
        }

		/// <summary>
		/// A service provider gets true at once. Otherwise, with no project selected, the result is
		/// HasReportableRequests. With a project selected, it needs box or core mask edit rights,
		/// and is false if the project or its permission set is missing. For example, a
		/// non-provider in a project where only CanEditCoreMask is true gets true.
		/// </summary>
		private bool HasMaskingEditingRights()
		{
			var serviceProvider = false;
			if (_store.State != null && _store.State.FeaturePermissionSet.IsServiceProvider)
			{
				serviceProvider = _store.State.FeaturePermissionSet.IsServiceProvider;
			}

			if (serviceProvider)
			{
				return serviceProvider;
			}

			// When State is null, the ?. chain makes ProjectId null too, so this branch also
			// covers a missing state; the ?? then yields false.
			if (_store.State?.NavigationState.ProjectId == null)
			{
				return _store.State?.FeaturePermissionSet.HasReportableRequests ?? serviceProvider;
			}

			var projectState = _store.State?.GetProject(_store.State?.NavigationState.ProjectId);

			if (projectState?.PermissionSet == null)
			{
				return serviceProvider;
			}

			// serviceProvider is false whenever this line is reached, so the | leaves the
			// edit-rights result unchanged.
			return (projectState.PermissionSet.CanEditBoxMask || projectState.PermissionSet.CanEditCoreMask) | serviceProvider;
		}

		/// <summary>
		/// Evaluated on every read against the current store state. ReportsViewModel.HasReports
		/// reads it for each item.
		/// </summary>
		public override bool CanShowReport => HasMaskingEditingRights();

        /// <summary>
        /// A new command is built on each read. The date setters raise a change for this property,
        /// so bindings pick up a fresh command.
        /// </summary>
        public ICommand EmailMaskingReportsCommand => new MvxCommand(EmailMaskingReports);

        /// <summary>
        /// The dates are read when the command runs, so the latest FromEmailDate and ToEmailDate
        /// are used.
        /// </summary>
        public void EmailMaskingReports()
        {
			Dispatch(ActionCreator.EmailMaskingReport(FromEmailDate, ToEmailDate));
        }

        /// <summary>
        /// Each item's LastEdited value is passed to DidChange under its own key. A refresh runs
        /// only when DidChange returns true for that key.
        /// </summary>
        protected override void Update(AppState appState)
        {
            var state = appState.ReportsState.MaskerReport;

            if (DidChange(state.UserMaskingReport.LastEdited, "UserMaskingReport"))
            {
                UpdateReportDownloading(appState);
            }

            if (DidChange(state.MaskingEmail.LastEdited, "MaskingEmail"))
            {
                UpdateEmailSending(appState);
            }
        }

        public void UpdateReportDownloading(AppState appState)
        {
            var state = appState.ReportsState.MaskerReport;

            // The loader's spinner and error text follow the item's fetch flag and exception on
            // every report change.
            Loader.IsLoading = state.UserMaskingReport.IsFetching;
            Loader.ErrorMessage = state.UserMaskingReport.Exception?.NiceMessage();

            var maskingReport = state.UserMaskingReport.Object;
            // Empty only when no report object exists and the loader has nothing else to show,
            // meaning HasInfo is false.
            Loader.IsEmpty = maskingReport == null && !Loader.HasInfo;

            // When the object is null, for example during a fetch, the lists keep their previous
            // contents.
            if (maskingReport != null)
            {
				// Clearing before refilling keeps repeated fetches from stacking duplicate rows.
				Incomplete.Clear();
				Rejected.Clear();

				foreach (var id in maskingReport.Incomplete)
				{
					// Each id is turned into names against the current app state. An id that
					// cannot be resolved becomes an Unknown row rather than being skipped.
					Incomplete.Add(new BoxDisplayModel(appState, id));
				}

				foreach (var id in maskingReport.Rejected)
				{
					Rejected.Add(new BoxDisplayModel(appState, id));
				}

                RaisePropertyChanged(() => Incomplete);
                RaisePropertyChanged(() => Rejected);
            }
        }

        public void UpdateEmailSending(AppState appState)
        {
            var state = appState.ReportsState.MaskerReport;

            var statusCode = state.MaskingEmail.Object;
            // Setting IsEmailingReports raises its change only when the value flips, so the busy
            // indicator follows the request.
            IsEmailingReports = state.MaskingEmail.IsFetching;

            // No dialog is shown while the request is in flight. The dialog appears on the update
            // that ends the fetch.
            if (IsEmailingReports)
            {
                return;
            }

            if (statusCode.HasValue)
            {
                var dialogView = _viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(OkayDialogViewModel), null, null), null) as OkayDialogViewModel;
                if (dialogView == null)
                {
                    // If the loader does not yield an OkayDialogViewModel, nothing is shown and
                    // MaskingEmail is not cleared.
                    return;
                }

                // Accepting dispatches ClearEmailMaskingReport, which resets MaskingEmail in the
                // reducer.
                dialogView.OnAccepted = () =>
                {
                    ClearEmail();
                };

                // Any code for which IsSuccessStatusCode holds gets the Email Sent text.
                if (statusCode.Value.IsSuccessStatusCode())
                {
                    dialogView.Title = "Email Sent";
                    dialogView.Message = "Please check your email for the report";
                }
                else if (statusCode.HasValue)
                {
                    // Only Unauthorized and InternalServerError set text here. Any other code, for
                    // example 404, leaves Title and Message as the dialog has them.
                    switch (statusCode.Value)
                    {
                        case HttpStatusCode.Unauthorized:
                            dialogView.Title = "Unauthorized";
                            dialogView.Message = "You cannot request reports of this nature";
                            break;
                        case HttpStatusCode.InternalServerError:
                            dialogView.Title = "System error";
                            dialogView.Message = "Try again later";
                            break;
                    }
                }

                ShowDialog(dialogView);
            }

            // Checked independently of the status code, so a failed request with an exception gets
            // its own Error dialog.
            if (state.MaskingEmail.Exception != null)
            {
                var dialogView = _viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(OkayDialogViewModel), null, null), null) as OkayDialogViewModel;
                if (dialogView == null)
                {
                    return;
                }

                dialogView.OnAccepted = () =>
                {
                    ClearEmail();
                };

                dialogView.Title = "Error";
                dialogView.Message=state.MaskingEmail.Exception.NiceMessage();
                ShowDialog(dialogView);
            }
        }

        private void ClearEmail()
        {
            Dispatch(ActionCreator.ClearEmailMaskingReport());
        }


        public DateTime FromEmailDate
        {
            get { return _fromEmailDate; }
            set
            {
                // Assigning an equal value returns early and raises no notifications.
                if (DateTime.Equals(_fromEmailDate, value)) return;
                _fromEmailDate = value;
                RaisePropertyChanged(() => EmailMaskingReportsCommand);
                RaisePropertyChanged(() => FromEmailDate);
            }
        }

        public DateTime ToEmailDate
        {
            get { return _toEmailDate; }
            set
            {
                if (DateTime.Equals(_toEmailDate, value)) return;
                _toEmailDate = value;
                RaisePropertyChanged(() => EmailMaskingReportsCommand);
                RaisePropertyChanged(() => ToEmailDate);
            }
        }

        public bool IsEmailingReports
        {
            get { return _isEmailingReports; }
            set
            {
                if (_isEmailingReports == value) return;
                _isEmailingReports = value;
                RaisePropertyChanged(() => IsEmailingReports);
                
            }
        }
    }

    /// <summary>
    /// Display names for one box id, looked up through the app state when the model is built. If
    /// GetAdressable returns null, box, borehole and project all read Unknown.
    /// </summary>
    public class BoxDisplayModel
    {
        public BoxDisplayModel(AppState appState, string boxId)
        {
            var adressable = appState.GetAdressable(boxId);

            if (adressable != null)
            {
                Box = adressable.Box.Name;
                Borehole = adressable.Borehole.Name;
                Project = adressable.Project.Name;
            }
            else
            {
                Box = "Unknown";
                Borehole = "Unknown";
                Project = "Unknown";
            }
        }

        public string Box { get; }

        public string Borehole { get; }

        public string Project { get; }
    }
}
