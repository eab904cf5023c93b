/*
 * Handles a change of the selected mineral filter for one borehole, either scheduling a spectral
 * data download for the matching class group or dispatching a message to configure the mineral
 * class mappings. Execute reads the state once to find a box with valid classification groups,
 * then picks that box's class group matching the filter's sensor and SOM level. ShouldDownloadDate
 * decides between the two paths, and DownloadSelectedMultiSomData builds the download job.
 * Started, success and failure messages bracket the work.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.SpectralOperations;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using Mitatix.App.Common.Components.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Selectors;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
	   public class ChangeSelectedMineralFilterAction : AsyncAction<AppState>
	{
		   public const string Type = "ChangeSelectedMineralFilterAction";

		   private readonly ISpectralFileRetriever _spectralFileRetriever;

		   private readonly IConnectivityWatcher _connectivity;

		   private readonly string _projectId;

		   private readonly string _boreholeId;

		   private readonly SpectralClassificationFilter _filter;

		   public ChangeSelectedMineralFilterAction(
		       string projectId,
		       string boreholeId,
		       SpectralClassificationFilter filter,
		       ISpectralFileRetriever spectralFileRetriever,
		       IConnectivityWatcher connectivity)
		       : base("ChangeSelectedMineralFilterAction")
		   {
			      _projectId = projectId;
			      _boreholeId = boreholeId;
			      _connectivity = connectivity;
			      _spectralFileRetriever = spectralFileRetriever;
			      _filter = filter;
		   }

		   /// <summary>
		   ///     Choose a valid Box - any box with data for this mineral group
		   ///     Then choose the correct set of spectra data for this group
		   ///     then check whether the data has been downloaded
		   ///     then check whether not downloaded or very old / not in connected mode
		   ///     then download it.
		   ///     then when we have a data, set up the mineral group downloads.
		   /// </summary>
		   public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
		   {
			      var appState = getState();

			      // With no such box the action returns without dispatching anything, not even the
			      // started message.
			      var boxId = appState.GetFirstBoxIdWithValidClassificationGroups(_boreholeId);

			      if (boxId == null)
				      {
					      return;
				      }

			      var boxState = appState.GetBoxState(boxId);

			      var spectralClassificationState = appState.GetBorehole(_boreholeId).SpectralClassification;

			      // The started message goes out only after the box and state lookups; an
			      // exception from those lookups escapes rather than producing a failure message.
			      dispatch(new ChangeSelectedMineralFilterStartedMessage(_boreholeId, _filter));

			      try
			      {
				         var selectedMultiSom = GetSelectedMultiSom(boxState, _filter);

				         // A null class group gives false here, so the else branch configures
				         // mappings with the filter even when the box has no matching group.
				         if (ShouldDownloadDate(_connectivity, selectedMultiSom))
				         {
					            // When a download is due but the group has an error message or is
					            // already fetching, nothing is scheduled, yet success is still
					            // dispatched below.
					            if (selectedMultiSom != null && selectedMultiSom.ErrorMessage == null && selectedMultiSom.IsFetching == false)
					            {
						               DownloadSelectedMultiSomData(
						                   spectralClassificationState,
						              dispatch,
						              _projectId,
						              _boreholeId,
						              boxId,
						              selectedMultiSom,
						              _spectralFileRetriever);
					            }
				         }
				         else
				         {
					            dispatch(Messages.ActionCreator.ConfigureMineralClassMappingsLibraryData(_projectId, _boreholeId, _filter));
				         }

				         // Success means a download was scheduled or mappings were requested; it
				         // does not wait for the download job to finish.
				         dispatch(new ChangeSelectedMineralFilterSuccessMessage(_boreholeId, _filter));
			      }
			      catch (Exception exception)
			      {
				         dispatch(new ChangeSelectedMineralFilterFailureMessage(_boreholeId, exception));
			      }
		   }

		   /// <summary>
		   /// Returns true when the group was never downloaded, or when online and its last update
		   /// is more than an hour old. For example, online with an update 90 minutes ago gives
		   /// true, while 30 minutes ago gives false. Offline, a downloaded group is never
		   /// refreshed.
		   /// </summary>
		   private static bool ShouldDownloadDate(
		       IConnectivityWatcher connectivity,
		       MultiSomClassGroupState selectedSomClassGroupState)
		   {
			      if (selectedSomClassGroupState == null)
				      {
					      return false;
				      }

			      if (!selectedSomClassGroupState.Downloaded)
				      {
					      return true;
				      }
			      var updatedDate = selectedSomClassGroupState.LastUpdated.Value;
			      if (connectivity.IsOnline)
			      {
				         return updatedDate < DateTime.Now.AddMinutes(-1 * 60);
			      }

			      return false;
		   }

		   private MultiSomClassGroupState GetSelectedMultiSom(
		       BoxState boxState,
		       SpectralClassificationFilter filter)
		   {
			      // Null entries in the box's class groups are dropped before matching.
			      var someClassGroups = boxState.ClassGroups.Values.Where(x => x != null).ToList();

			      // If several groups share the sensor and SOM level, the first in the
			      // dictionary's enumeration order wins; with no match the result is null.
			      var selectedSomClassGroup = someClassGroups.FirstOrDefault(
				      x =>
				      x.Sensor == filter.Sensor
				      && x.SomLevel == filter.ClassificationGroup.SOMLEVELNAME);
			      return selectedSomClassGroup;
		   }

		   private static void DownloadSelectedMultiSomData(
		       SpectralClassificationState state,
		       Action<Message> dispatch,
		       string projectId,
		       string boreholeId,
		       string boxId,
		       MultiSomClassGroupState selectedMultiSom,
		       ISpectralFileRetriever spectralFileRetriever)
		   {
			      if (selectedMultiSom == null)
				      {
					      return;
				      }

			      // A box and class group entry that already exists and is busy means a download
			      // is under way, so no second job is scheduled.
			      if (state.BoxSpectralData.TryGetValue(boxId, selectedMultiSom, out var updated))
				      {
					      if (updated != null && updated.IsBusy)
						      {
							         return;
						      }
				      }

			      var currentProjectId = projectId;

			      var currentBoreholeId = boreholeId;

			      var currentBoxId = boxId;

			      var downloadSpectralJob = new DownloadSpectralDataForClassGroup(spectralFileRetriever, boxId, selectedMultiSom);

			      // The completion callback turns the finished job into a BoxDownloadJobCompleted
			      // for this project, borehole and box.
			      var scheduleDownloadJobMessage = new ScheduleJobMessage(
				      downloadSpectralJob,
				      completeJob => new BoxDownloadJobCompleted(currentProjectId, currentBoreholeId, currentBoxId, completeJob));

			      // The started message carries the job itself and is dispatched before the
			      // schedule message, so reducers hear of the job before the scheduler receives
			      // it.
			      dispatch(new DownloadSpectralDataStarted(currentProjectId, currentBoreholeId, boxId, selectedMultiSom, downloadSpectralJob));

			      dispatch(scheduleDownloadJobMessage);
		   }
	}
}
