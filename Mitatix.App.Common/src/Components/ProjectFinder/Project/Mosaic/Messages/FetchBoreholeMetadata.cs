/*
 * Loads box metadata for one borehole from a metadata read model and reports Started, then either
 * Succeeded or Failed. Unlike the depth-info action, it does not consult the state: the caller
 * supplies the modified date. An empty result flagged as changed counts as invalid metadata and is
 * reported as a failure. Otherwise Succeeded carries the returned date, the change flag, a list of
 * the metadata and the local time at dispatch.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Redux;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
	public class FetchBoreholeMetadata : AsyncAction<AppState>
	{
		public const string Type = nameof(FetchBoreholeMetadata);

		/// <summary>
		/// Passed unchanged to the read model together with the borehole id.
		/// </summary>
		private readonly DateTime? _modifiedDate;
		private readonly string _boreholeId;
		private readonly IBoxMetaDataReadModel _metaDataReadModel;

		public FetchBoreholeMetadata(string boreholeId, IBoxMetaDataReadModel metaDataReadModel, DateTime? modifiedDate) :
			base(Type)
		{
			_boreholeId = boreholeId;
			_metaDataReadModel = metaDataReadModel;
			_modifiedDate = modifiedDate;
		}

		public override async Task Execute(Action<Message> dispatch, Func<AppState> getState,
			CancellationToken cancellationToken)
		{
			dispatch(new FetchBoreholeMetadataStarted(_boreholeId));

			try
			{
				var cachable = await _metaDataReadModel.BoxMetaDataForBorehole(_boreholeId, _modifiedDate);

				// Example: no data with DidChange true dispatches Failed; no data with DidChange
				// false dispatches Succeeded with an empty list.
				if (!cachable.Data.Any() && cachable.DidChange)
				{
					var exception = new Exception($"Borehole {_boreholeId} has invalid metadata.");
					dispatch(new FetchBoreholeMetadataFailed(_boreholeId, exception));
				}
				else
				{
					// ToList materialises the data into a list before it goes into the message;
					// DateTime.Now stamps the local time at which the response was handled.
					dispatch(new FetchBoreholeMetadataSucceeded(_boreholeId, cachable.ModifiedDate, cachable.DidChange,
						cachable.Data?.ToList(), DateTime.Now));
				}
			}
			catch (Exception ex)
			{
				// A TaskCanceledException becomes a generic timeout message; other exceptions are
				// forwarded as they are.
				var exception = ex is TaskCanceledException ? new Exception("The request timed out.") : ex;
				dispatch(new FetchBoreholeMetadataFailed(_boreholeId, exception));
			}
		}
	}

	public class FetchBoreholeMetadataStarted : Message, IBoreholeSpecific
	{
		public const string Type = nameof(FetchBoreholeMetadataStarted);
		public string BoreholeId { get; }

		public FetchBoreholeMetadataStarted(string boreholeId) : base(Type)
		{
			BoreholeId = boreholeId;
		}
	}

	public class FetchBoreholeMetadataSucceeded : Message, IBoreholeSpecific
	{
		public const string Type = nameof(FetchBoreholeMetadataSucceeded);

		public FetchBoreholeMetadataSucceeded(string boreholeId, DateTime? modifiedDate, bool didChange,
			System.Collections.Generic.IEnumerable<BoxMetaData> metaDatas, DateTime updateDate) : base(Type)
		{
			BoreholeId = boreholeId;
			ModifiedDate = modifiedDate;
			DidChange = didChange;
			MetaDatas = metaDatas;
			UpdateDate = updateDate;
		}

		public string BoreholeId { get; }
		public DateTime? ModifiedDate { get; }
		public bool DidChange { get; }
		public System.Collections.Generic.IEnumerable<BoxMetaData> MetaDatas { get; }
		/// <summary>
		/// The local clock time at dispatch, kept apart from the ModifiedDate that the read model
		/// returned.
		/// </summary>
		public DateTime UpdateDate { get; }
	}

	public class FetchBoreholeMetadataFailed : Message, IBoreholeSpecific
	{
		public const string Type = nameof(FetchBoreholeMetadataFailed);

		public FetchBoreholeMetadataFailed(string boreholeId, Exception exception) : base(Type)
		{
			BoreholeId = boreholeId;
			Exception = exception;
		}

		public string BoreholeId { get; }

		public Exception Exception { get; }
	}
}
