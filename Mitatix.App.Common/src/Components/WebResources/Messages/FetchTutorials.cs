/*
 * Async action that loads the tutorial list from the resolved web resources service and reports
 * the outcome as messages: Started first, then Success with the list or Failed with the caught
 * exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ClientResources;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.WebResources.Messages
{
	public class FetchTutorials : AsyncAction<AppState>
	{
		public const string Type = "FetchTutorials";
		private readonly IWebResources _webResources;

		public FetchTutorials() : base(Type)
		{
			this._webResources = Mvx.Resolve<IWebResources>();
		}
		
		/// <summary>
		/// Any exception from the service call becomes a Failed message and does not propagate to
		/// the caller.
		/// </summary>
		public override async Task Execute(Action<Message> dispatch, Func<AppState> getState,
			CancellationToken cancellationToken)
		{
			try
			{
				dispatch(new FetchTutorialsStarted());
				
				var list = await _webResources.GetTutorialListAsync();

				dispatch(new FetchTutorialsSuccess(list));
			}
			catch (Exception exception)
			{
				dispatch(new FetchTutorialsFailed(exception));

				return;
			}
		}
	}
}
