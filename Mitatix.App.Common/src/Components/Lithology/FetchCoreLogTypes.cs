/*
 * Fetches core log types as an async action. It dispatches Started first, then Succeeded with the
 * results copied into a list, or Failed carrying any exception thrown.
 */
using IXTADOR.Shared.Services.Lithology;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Lithology
{
	public class FetchCoreLogTypes : AsyncAction<AppState>
	{
		private readonly ICoreLogReadModel _coreLogReadModel;

		public const string Type = "FetchCoreLogTypes";

		public FetchCoreLogTypes(
			ICoreLogReadModel coreLogReadModel)
			: base(Type)
		{
			_coreLogReadModel = coreLogReadModel;
		}

		public async override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
		{
			dispatch(new FetchCoreLogTypesStarted());

			try
			{
				var coreLogTypes = await _coreLogReadModel.GetCoreLogTypes();

				// ToList runs inside the try, so errors raised while enumerating also become a
				// Failed message.
				dispatch(new FetchCoreLogTypesSucceeded(coreLogTypes.ToList()));
			}
			catch (Exception exception)
			{
				dispatch(new FetchCoreLogTypesFailed(exception));
			}
		}
	}
}
