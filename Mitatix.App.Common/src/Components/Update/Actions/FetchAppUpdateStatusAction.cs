/*
 * Asynchronous action that asks the update service whether an update is available and then fetches
 * the release notes. It dispatches Started before either call, then one Success carrying both
 * results, or an Error with the exception if either call throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Update.Actions
{
	class FetchAppUpdateStatusAction : AsyncAction<AppState>
	{
		public new const string Type = nameof(FetchAppUpdateStatusAction);
        private readonly IUpdateService _updateService;

        public FetchAppUpdateStatusAction(IUpdateService updateService) : base(nameof(FetchAppUpdateStatusAction))
	    {
	        _updateService = updateService;
	    }

		public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
		{
			dispatch(new FetchAppUpdateStatusStarted());

			try
			{
			    // The calls run one after the other. If the availability check throws, the release
			    // notes are never requested.
			    var isUpdateAvailable = await _updateService.AreUpdatesAvailable();
			    var releaseNotes = await _updateService.GetReleaseNotes();
			    dispatch(new FetchAppUpdateStatusSuccess(releaseNotes, isUpdateAvailable));
			}
			catch (Exception ex)
			{
				dispatch(new FetchAppUpdateStatusError(ex));
			}
		}
	}
}
