/*
 * Async action that loads all library info for one box from the box SOM info read model and
 * reports the outcome as messages. The constructor rejects null ids or a null read model, so every
 * message it later sends carries non-null ids. Execute dispatches Started, awaits the read model,
 * and then dispatches either Success with the result or Failure with the exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;

using IXTADOR.Shared.Services.MetaData;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages
{
	public class FetchAllBoxLibraryInfoForBox : AsyncAction<AppState>
	{
		public const string Type = "FetchAllBoxLibraryInfoForBox";

		private readonly string					_projectId;
		private readonly string					_boreholeId;
		private readonly string					_boxId;
		private readonly IBoxSomInfoReadModel	_boxSomInfoReadModel;
		public FetchAllBoxLibraryInfoForBox(string projectId, string boreholeId, string boxId, IBoxSomInfoReadModel boxSomInfoReadModel )
			: base(Type)
		{
			if ( projectId == null )
				throw new ArgumentNullException( nameof( projectId ) );
			if ( boreholeId == null )
				throw new ArgumentNullException( nameof( boreholeId ) );
			if ( boxId == null )
				throw new ArgumentNullException( nameof( boxId ) );
			if ( boxSomInfoReadModel == null )
				throw new ArgumentNullException( nameof( boxSomInfoReadModel ) );

			_projectId           = projectId;
			_boreholeId          = boreholeId;
			_boxId               = boxId;
			_boxSomInfoReadModel = boxSomInfoReadModel;
		}

		/// <summary>
		/// Started is dispatched before the await, so it reaches the store before either outcome.
		/// Any exception is turned into a Failure message instead of escaping Execute, and that
		/// includes an exception thrown while dispatching Success.
		/// </summary>
		public override async Task Execute( Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken )
		{
			dispatch( new FetchAllBoxLibraryInfoForBoxStarted( _projectId, _boreholeId, _boxId ) );

			try
			{
				var allInfo = await _boxSomInfoReadModel.GetAllBoxLibraryInfoForBox( _boxId );
				dispatch( new FetchAllBoxLibraryInfoForBoxSuccess( _projectId, _boreholeId, _boxId, allInfo ) );
			}
			catch ( Exception ex )
			{
				dispatch( new FetchAllBoxLibraryInfoForBoxFailure( _projectId, _boreholeId, _boxId, ex ) );
			}
		}
	}
}
