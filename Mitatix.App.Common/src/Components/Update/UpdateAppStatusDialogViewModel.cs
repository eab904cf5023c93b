/*
 * Backs the update dialog by turning the store's update state into bindable flags and user actions
 * into store messages. Each store change runs Update, which derives the flags from the fetch and
 * apply results, and the property setters raise notifications only when a value changes. Commands
 * dispatch fetch, apply, pause and clear-flag messages. The middleware and reducer answer with new
 * state, which flows back through Update. When this instance does not hold the update lock, only
 * the release notes and the pause setting are refreshed.
 */
using System;
using System.Windows.Input;
using Mitatix.App.Common.Services;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Common.Components.Update.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Components.Update
{
	public class UpdateAppStatusDialogViewModel : MvxComponent<AppState>
	{
		private readonly IUpdateService _updateService;
		private readonly IAuthenticationContext _authenticationContext;
		private readonly IEnvironment _environment;
		private readonly IConnectivityWatcher _connectivityWatcher;
		private readonly IUpdateLock _updateLock;
		/// <summary>
		/// Guards Initialize so that the lock is read only on the first Update.
		/// </summary>
		private bool _initialized;
		/// <summary>
		/// Backing field for PauseAutomaticUpdates; SetAutomaticUpdates writes it directly so that
		/// loading from state does not dispatch a new pause time.
		/// </summary>
		private bool _pauseAutomaticUpdates;
		private DateTimeOffset? _nextUpdateTime;
		private string _htmlToDisplay;
		private bool _isFetchingUpdateStatus;
		private Exception _exception;
		private bool _isStatusFetchError;
		private bool _isAnotherInstanceOpen;
		private bool _isUpdateAvailable;
		private bool _isDownloadingUpdate;
		private bool _isUpdateDownloaded;
		private bool _isDownloadError;
		private bool _isUpdateInstalled;
		private bool _isUpToDate;

		public UpdateAppStatusDialogViewModel(
			IMvxViewModelLoader viewModelLoader,

			IUpdateService updateService,
			IUpdateLock updateLock,
			IAuthenticationContext authenticationContext,
			IEnvironment environment,
			IConnectivityWatcher connectivityWatcher,
			IStore<AppState> store) : base(store)
		{
			_updateService = updateService;
			_authenticationContext = authenticationContext;
			_environment = environment;
			_connectivityWatcher = connectivityWatcher;
			_updateLock = updateLock;
		}

		/// <summary>
		/// Reads the lock once; later Updates keep this first answer even if IsLockAcquired changes
		/// afterwards.
		/// </summary>
		private void Initialize(AppState state)
		{
			if (_initialized)
			{
				return;
			}
			_initialized = true;
			IsAnotherInstanceOpen = !_updateLock.IsLockAcquired;
		}

		/// <summary>
		/// Runs on each store change. The release notes and pause state refresh for every instance,
		/// but the fetch and download flags are derived only when this instance holds the lock.
		/// </summary>
		protected override void Update(AppState state)
		{
			Initialize(state);

			var updateState = state.UpdateState;
			// Null until a check succeeds; the HtmlToDisplay setter then substitutes placeholder
			// text.
			HtmlToDisplay = updateState.UpdateAvailable.Object?.ReleaseNotes;
			SetAutomaticUpdates(state);

			if (IsAnotherInstanceOpen)
			{
				return;
			}

			IsFetchingUpdateStatus = updateState.UpdateAvailable.IsBusy;
			IsStatusFetchError = updateState.UpdateAvailable.Exception != null;
			FetchUpdateStatusError = updateState.UpdateAvailable.Exception;
			IsUpdateAvailable = updateState.UpdateAvailable.Object?.UpdateAvailable ?? false;
			// Starts as the inverse of availability; the block below clears both flags when an
			// apply is underway, finished or failed.
			IsUpToDate = !IsUpdateAvailable;

			IsDownloadingUpdate = updateState.ApplyUpdate.IsBusy;
			IsUpdateDownloaded = updateState.ApplyUpdate.Object != null;
			IsDownloadError = updateState.ApplyUpdate.Exception != null;
			// True while the launch counter is above zero and nothing has been applied in this
			// session, e.g. a start with ShowLaunchUpdateCount 3 and an empty ApplyUpdate.
			IsUpdateInstalled = (state.UpdateState.IsFirstLaunchAfterUpdate ?? false) && updateState.ApplyUpdate.Object == null;

			// Download states take priority: with an update available and ApplyUpdate busy,
			// IsUpdateAvailable and IsUpToDate both end false, leaving only IsDownloadingUpdate
			// set.
			if (IsUpdateDownloaded || IsDownloadingUpdate || IsDownloadError)
			{
				IsUpdateAvailable = false;
				IsUpToDate = false;
			}
		}

		/// <summary>
		/// Writes the field rather than the setter, so mirroring the stored time does not dispatch
		/// a new SetNextUpdateTimeMessage. Pause reads as on only while the stored time lies in the
		/// future, so an elapsed pause reads as off at the next Update.
		/// </summary>
		private void SetAutomaticUpdates(AppState state)
		{
			var updateState = state.UpdateState;
			NextUpdateTime = updateState.NextUpdateTime;
			_pauseAutomaticUpdates = NextUpdateTime != null && NextUpdateTime > DateTimeOffset.Now;
			RaisePropertyChanged(() => NextUpdateTime);
			RaisePropertyChanged(() => PauseAutomaticUpdates);
		}

		/// <summary>
		/// Requests a status check only when this instance holds the update lock; otherwise the
		/// dialog goes straight to the another-instance state.
		/// </summary>
		public override void Start()
		{
			base.Start();
			if (_updateLock.IsLockAcquired)
			{
				Dispatch(new StartFetchAppUpdateStatusAction());
			}
			else
			{
				IsAnotherInstanceOpen = true;
			}
		}

		public bool PauseAutomaticUpdates
		{
			get { return _pauseAutomaticUpdates; }
			set
			{
				if (_pauseAutomaticUpdates == value)
				{
					return;
				}
				_pauseAutomaticUpdates = value;
				RaisePropertyChanged(() => PauseAutomaticUpdates);
				RaisePropertyChanged(() => PauseAutomaticUpdates);
				// Pausing stores a resume time 20160 minutes (14 days) ahead, and the middleware
				// skips automatic applies until then; unpausing sends null. The reducer stores
				// either value, and Update reads it back.
				if (_pauseAutomaticUpdates)
				{
					Dispatch(new SetNextUpdateTimeMessage(DateTimeOffset.Now + TimeSpan.FromMinutes(20160)));
				}
				else
				{
					Dispatch(new SetNextUpdateTimeMessage(null));
				}
			}
		}


		/// <summary>
		/// Copied from the store by SetAutomaticUpdates; setting it here dispatches nothing to the
		/// store.
		/// </summary>
		public DateTimeOffset? NextUpdateTime
		{
			get
			{
				return _nextUpdateTime;
			}
			set
			{
				if (_nextUpdateTime.Equals(value))
				{
					return;
				}
				_nextUpdateTime = value;
				RaisePropertyChanged(() => NextUpdateTime);
			}
		}

		public string HtmlToDisplay
		{
			get { return _htmlToDisplay; }
			set 
			{
				if (_htmlToDisplay == value)
				{
					return;
				}

				// Null or empty notes are replaced by a fixed placeholder, so a check without
				// notes still shows text.
				if (string.IsNullOrEmpty(value))
				{
					_htmlToDisplay = "No release notes available.";
					RaisePropertyChanged(() => HtmlToDisplay);
				}
				else
				{
					_htmlToDisplay = value;
					RaisePropertyChanged(() => HtmlToDisplay);
				}

				RaisePropertyChanged(() => HtmlToDisplay);
			}
		}

		public bool IsFetchingUpdateStatus
		{
			get { return _isFetchingUpdateStatus; }
			set
			{
				if (_isFetchingUpdateStatus == value)
				{
					return;
				}
				_isFetchingUpdateStatus = value;
				RaisePropertyChanged(() => IsFetchingUpdateStatus);
			}
		}

		/// <summary>
		/// Compared with object.Equals, which is reference equality for exceptions, so a new
		/// exception instance raises a change even if its message matches.
		/// </summary>
		public Exception FetchUpdateStatusError
		{
			get { return _exception; }
			set
			{
				if (Equals(_exception, value))
				{
					return;
				}
				_exception = value;
				RaisePropertyChanged(() => FetchUpdateStatusError);
			}
		}

		public bool IsStatusFetchError
		{
			get { return _isStatusFetchError; }
			set
			{
				if (_isStatusFetchError == value)
				{
					return;
				}
				_isStatusFetchError = value;
				RaisePropertyChanged(() => IsStatusFetchError);
			}
		}

		/// <summary>
		/// Set from the lock in Initialize or Start; while it is true, Update stops deriving the
		/// fetch and download flags.
		/// </summary>
		public bool IsAnotherInstanceOpen
		{
			get => _isAnotherInstanceOpen;
			set
			{
				if (_isAnotherInstanceOpen == value)
				{
					return;
				}
				_isAnotherInstanceOpen = value;
				RaisePropertyChanged(() => IsAnotherInstanceOpen);
			}
		}

		/// <summary>
		/// Each get builds a new command; running it dispatches another status request, which the
		/// middleware still gates.
		/// </summary>
		public ICommand RetryFetchUpdateStatusCommand
		{
			get
			{
				return new MvxCommand(RetryFetchUpdateStatusCommandHandler);
			}
		}

		private void RetryFetchUpdateStatusCommandHandler()
		{
			Dispatch(new StartFetchAppUpdateStatusAction());
		}

		public bool IsUpdateAvailable
		{
			get { return _isUpdateAvailable; }
			set
			{
				if (_isUpdateAvailable == value)
				{
					return;
				}
				_isUpdateAvailable = value;
				RaisePropertyChanged(() => IsUpdateAvailable);
			}
		}

		public ICommand DownloadUpdateCommand
		{
			get
			{
				return new MvxCommand(DownloadUpdateCommandHandler);
			}
		}

		/// <summary>
		/// Dispatches a manual apply request; unlike the automatic path, the middleware acts on it
		/// even while automatic updates are paused.
		/// </summary>
		private void DownloadUpdateCommandHandler()
		{
			Dispatch(new StartApplyAppUpdateAction());
		}

		public bool IsDownloadingUpdate
		{
			get { return _isDownloadingUpdate; }
			set
			{
				if (_isDownloadingUpdate == value)
				{
					return;
				}
				_isDownloadingUpdate = value;
				RaisePropertyChanged(() => IsDownloadingUpdate);
			}
		}

		public bool IsUpdateInstalled
		{
			get { return _isUpdateInstalled; }
			set
			{
				if (_isUpdateInstalled == value)
				{
					return;
				}
				_isUpdateInstalled = value;
				RaisePropertyChanged(() => IsUpdateInstalled);
			}
		}

		public bool IsUpdateDownloaded
		{
			get { return _isUpdateDownloaded; }
			set
			{
				if (_isUpdateDownloaded == value)
				{
					return;
				}
				_isUpdateDownloaded = value;
				RaisePropertyChanged(() => IsUpdateDownloaded);
			}
		}

		public ICommand RestartApplicationCommand
		{
			get
			{
				return new MvxCommand(RestartApplicationCommandHandler);
			}
		}

		/// <summary>
		/// Restarts through the platform environment; nothing is dispatched to the store first.
		/// </summary>
		private void RestartApplicationCommandHandler()
		{
			_environment.Restart();
		}

		public bool IsDownloadError
		{
			get { return _isDownloadError; }
			set
			{
				if (_isDownloadError == value)
				{
					return;
				}
				_isDownloadError = value;
				RaisePropertyChanged(() => IsDownloadError);
			}
		}

		/// <summary>
		/// Reuses the download handler, so a retry is the same StartApplyAppUpdateAction with the
		/// same middleware checks.
		/// </summary>
		public ICommand RetryDownloadCommand
		{
			get
			{
				return new MvxCommand(DownloadUpdateCommandHandler);
			}
		}

		public bool IsUpToDate
		{
			get { return _isUpToDate; }
			set
			{
				if (_isUpToDate == value)
				{
					return;
				}
				_isUpToDate = value;
				RaisePropertyChanged(() => IsUpToDate);
			}
		}

		public ICommand CloseCommand
		{
			get
			{
				return new MvxCommand(CloseCommandHandler);
			}
		}

		/// <summary>
		/// Clears the launch counter before closing; the reducer keeps the counter if an update was
		/// applied in this session.
		/// </summary>
		private void CloseCommandHandler()
		{
			Dispatch(new ClearFirstLaunchAfterUpdateFlagMessage());
			Close(this);
		}

		public ICommand OpenReleaseNotesInBrowser
		{
			get
			{
				return new MvxCommand(OpenReleaseNotesInBrowserHandler);
			}
		}

		/// <summary>
		/// Opens the update service's release-notes address through the environment's browser call.
		/// </summary>
		private void OpenReleaseNotesInBrowserHandler()
		{
			_environment.OpenBrowser(_updateService.ReleaseNotesUrl);
		}
	}
}
