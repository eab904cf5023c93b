/*
 * Refreshes the image product hierarchies of one project's stale boreholes in a single request,
 * and defines the project-level messages that bracket that refresh. Execute reads the project from
 * the state and asks the read model only for boreholes whose data is stale and not already being
 * fetched. It then dispatches one per-borehole success for each modified borehole the response
 * lists, followed by a project-level success. Any exception becomes a project-level failure
 * message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder
{
	public class LoadProjectImageProducts : AsyncAction<AppState>
	{
		public new const string Type = "LoadProjectImageProducts";
		private readonly IImageProductHierarchyReadModel _imageProductReadModel;
		private readonly string _projectId;

		/// <summary>
		/// Seconds after which loaded image products count as stale; 600 is ten minutes.
		/// </summary>
		public int AllowedStaleness { get; set; } = 600;

		public LoadProjectImageProducts(IImageProductHierarchyReadModel imageProductReadModel, string projectId) : base(Type)
		{
			_imageProductReadModel = imageProductReadModel;
			_projectId = projectId;
		}

		public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
		{
			try
			{
				ProjectState project = AppStateSelectors.GetProject(getState(), _projectId);

				// This return, and the one when no borehole qualifies, both happen before the
				// started message, so a skipped run dispatches nothing.
				if (project.ProjectImageProductState.IsFetching) return;

				ProjectImageProductHierarchyRequest request = new ProjectImageProductHierarchyRequest {ProjectId = _projectId};

				foreach (BoreholeState boreholeState in project.Boreholes.Values)
				{
					// A borehole with no image products yet has a null LastUpdated and so counts
					// as stale, and its null IsFetching is not true, so it is requested; its
					// current ModifiedDate, possibly null, is sent along with it.
					if (IsStale(boreholeState.ImageProducts?.LastUpdated) && (boreholeState.ImageProducts?.IsFetching != true))
						request.BoreholeProductModifiedDates.Add(new BoreholeAndModifiedDate(boreholeState._id, boreholeState.ImageProducts?.ModifiedDate));
				}

				if (request.BoreholeProductModifiedDates.Count == 0) return;

				dispatch(new FetchProjectImageProductsStarted(_projectId, DateTime.Now));
				var response = await _imageProductReadModel.GetProductHierarchyForProject(request);
				foreach (BoreholeAndModifiedDate modifiedBorehole in response.ModifiedBoreholes)
				{
					ImageProductHierarchy imageProducts = response.GetProductHierarchyForBorehole(modifiedBorehole.BoreholeId);
					// Each hierarchy is wrapped with the modified date from the response and
					// marked as changed.
					Cachable<ImageProductHierarchy> boreholeImageProductResponse = new Cachable<ImageProductHierarchy>(modifiedBorehole.ModifiedDate, imageProducts, didChange: true);
					dispatch(new FetchImageProductsSuccess(modifiedBorehole.BoreholeId, boreholeImageProductResponse, DateTime.Now));
				}
				dispatch(new FetchProjectImageProductsSucceeded(_projectId, DateTime.Now));
			}
			catch (Exception ex)
			{
				// Any exception in the try, from reading the project state through dispatching, is
				// reported here with the project id.
				dispatch(new FetchProjectImageProductsFailed(_projectId, ex, DateTime.Now));
			}
		}

		private bool IsStale(DateTime? lastUpdated)
		{
			// With the default of 600, a borehole updated 11 minutes ago is stale and one updated
			// 5 minutes ago is not; a null time always counts as stale.
			return (lastUpdated == null || lastUpdated < DateTime.Now.AddSeconds(AllowedStaleness * -1));
		}
	}

	public class FetchProjectImageProductsStarted : Message, IProjectSpecific
	{
		public new const string Type = "FetchProjectImageProductsStarted";

		public FetchProjectImageProductsStarted(string projectId, DateTime now) : base(Type)
		{
			ProjectId = projectId;
			AtTime = now;
		}

		public string ProjectId { get; }
		public DateTime AtTime { get; }
	}

	public class FetchProjectImageProductsSucceeded : Message, IProjectSpecific
	{
		public new const string Type = "FetchProjectImageProductsSuccess";

		public FetchProjectImageProductsSucceeded(string projectId, DateTime now) : base(Type)
		{
			ProjectId = projectId;
			AtTime = now;
		}

		public string ProjectId { get; }
		public DateTime AtTime { get; }

	}

	public class FetchProjectImageProductsFailed : Message, IProjectSpecific
	{
		public new const string Type = "FetchProjectImageProductsFailed";

		public FetchProjectImageProductsFailed(string projectId, Exception exception, DateTime now) : base(Type)
		{
			ProjectId = projectId;
			Exception = exception;
			AtTime = now;
		}

		public string ProjectId { get; }
		public Exception Exception { get; }
		public DateTime AtTime { get; }

	}

}
