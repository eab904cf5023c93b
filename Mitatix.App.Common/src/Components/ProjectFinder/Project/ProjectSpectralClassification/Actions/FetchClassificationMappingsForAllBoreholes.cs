/*
 * An async Redux-style action that loads a project's classification mappings and borehole QAQC
 * states, but only when the project's spectral classification filter details are not younger than
 * five hours. When a fetch is due, it dispatches a Started message. A worker task then fetches the
 * mappings, grouped by borehole, and after that the QAQC states, dispatching per-borehole apply
 * messages along the way. It ends with a Success message carrying both lists, or a Failure message
 * carrying the exception. Every read of app state goes through getState, so each check sees the
 * state as it is at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
	

	class FetchClassificationMappingsForAllBoreholes : AsyncAction<AppState>
	{
		public const string Type = "FetchClassificationMappingsForAllBoreholes";

		private readonly string projectId;
		private readonly IClassificationReadModel classificationReadModel;
		private readonly IBoreholeQAQCStateReadWriteModel qaqcReadModel;

		public FetchClassificationMappingsForAllBoreholes(string projectId, IClassificationReadModel classificationReadModel, IBoreholeQAQCStateReadWriteModel qaqcReadModel) 
			: base(Type)
		{
			this.projectId = projectId;
			this.classificationReadModel = classificationReadModel;
			this.qaqcReadModel = qaqcReadModel;
		}


		public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
		{
			await Run(dispatch, getState, cancellationToken, projectId, classificationReadModel, qaqcReadModel);
		}

		public async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId, IClassificationReadModel classificationReadModel, IBoreholeQAQCStateReadWriteModel qaqcReadModel)
		{

			// Runs the two fetches one after the other: the QAQC fetch starts only once the
			// mappings fetch has completed. An exception in either one skips the Success message
			// and lands in the catch below.
			async Task<FetchClassificationMappingsForAllBoreholesSuccess> Action()
			{
				var classificationMappings = await FetchClassificationMappings(dispatch, getState, cancellationToken, projectId, classificationReadModel);

				var qaqcState = await FetchQaqcState(dispatch, getState, cancellationToken, projectId, qaqcReadModel);
				
				return new FetchClassificationMappingsForAllBoreholesSuccess(projectId, classificationMappings, qaqcState);
			}

			var filterLastUpdated = getState().GetProject(projectId).SpectralClassification.FilterDetails.LastUpdated;
			// Only refetch the data every 5 hours
			if (!filterLastUpdated.IsYoungerThan(TimeSpan.FromHours(5)))
			{
				// Started is dispatched only when a fetch happens; if the filter details are still
				// fresh, no message is dispatched at all.
				dispatch(new FetchClassificationMappingsForAllBoreholesStarted(projectId));

				try
				{
					// Task.Run moves the whole fetch onto the thread pool, so the apply messages
					// inside both fetches are dispatched from that thread rather than from the
					// caller's.
					var successAction = await Task.Run(Action);
					dispatch(successAction);
				}
				catch (Exception e)
				{
					// By now Started has been dispatched, so Failure is what ends the fetch when
					// anything in the task throws, including a throwing dispatch call.
					dispatch(new FetchClassificationMappingsForAllBoreholesFailure(projectId, e));
				}
			}
		}

		private static async Task<List<IGrouping<string, ClassificationMapping>>> FetchClassificationMappings(
			Action<Message> dispatch,
			Func<AppState> getState,
			CancellationToken cancellationToken,
			string projectId,
			IClassificationReadModel readModel)
		{
			var classifications = await readModel.GetClassification(projectId);
			// Each grouping holds every mapping for one borehole id, and groups keep the order in
			// which ids first appear. For example, mappings for A, B, A give the groups A (two
			// items) and B (one item).
			var groupings = classifications.GroupBy(x => x.BoreholeId).ToList();

			var projectState = getState().GetProject(projectId);

			foreach (var grouping in groupings)
			{
				// Boreholes missing from project state get no apply message, but their groups are
				// still returned and carried in Success.
				if (projectState.Boreholes.TryGetValue(grouping.Key, out var boreholeState))
				{
					// Mappings that are already set are never overwritten here; only boreholes
					// whose mappings have no LastUpdated value receive them.
					if (!boreholeState.SpectralClassification.ClassificationMappings.LastUpdated.HasValue)
					{
						// Only apply the classification mappings if they are currently uninitialised
						dispatch(
							new ApplyClassificationMappingsMessage(
								projectId,
								grouping.Key,
								grouping.ToList()));
					}
				}
			}
			return groupings;

		}

		private static async Task<List<BoreholeQAQCState>> FetchQaqcState(
			Action<Message> dispatch,
			Func<AppState> getState,
			CancellationToken cancellationToken,
			string projectId, 
			IBoreholeQAQCStateReadWriteModel readModel)
		{
			var qaqcState = await readModel.ProjectQAQCState(projectId);
			var boreholeQaqcModels = qaqcState.Select(x => x.ToModel()).ToList();
			foreach (var qaqc in boreholeQaqcModels)
			{
				// Unlike the mappings, every QAQC state is applied without a freshness check,
				// keyed by its _id.
				dispatch(new ApplyQAQCStateMessage(projectId, qaqc._id, qaqc));
			}
			return boreholeQaqcModels;
		}

	}


	public class FetchClassificationMappingsForAllBoreholesStarted : Message, IProjectSpecific
	{
		public const string Type = "FetchClassificationMappingsForAllBoreholesStarted";
		
		public FetchClassificationMappingsForAllBoreholesStarted(string projectId) : base(Type)
		{
			ProjectId = projectId;
		}
		public string ProjectId { get; }
	}

	public class FetchClassificationMappingsForAllBoreholesSuccess : Message, IProjectSpecific
	{
		public const string Type = "FetchClassificationMappingsForAllBoreholesSuccess";

		public string ProjectId { get; }
		/// <summary>
		/// Holds one group per borehole id, including groups for boreholes that are absent from
		/// project state.
		/// </summary>
		public List<IGrouping<string, ClassificationMapping>> ClassificationMappings { get; }
		public List<BoreholeQAQCState> QaqcState { get; }

		public FetchClassificationMappingsForAllBoreholesSuccess(string projectId, List<IGrouping<string, ClassificationMapping>> classificationMappings, List<BoreholeQAQCState> qaqcState) : base(Type)
		{
			ProjectId = projectId;
			ClassificationMappings = classificationMappings;
			QaqcState = qaqcState;
		}
	}
	public class FetchClassificationMappingsForAllBoreholesFailure : Message, IProjectSpecific
	{
		public const string Type = "FetchClassificationMappingsForAllBoreholesFailure";
		
		public FetchClassificationMappingsForAllBoreholesFailure(string projectId, Exception exception) : base(Type)
		{
			ProjectId = projectId;
			Exception = exception;
		}
		public string ProjectId { get; }
		public Exception Exception { get; }
	}
}
