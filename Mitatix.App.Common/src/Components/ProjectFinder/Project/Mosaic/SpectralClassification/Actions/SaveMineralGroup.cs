/*
 * Saves a mineral group for a project by converting the display model into a mineral group and
 * passing it to the write model. Dispatches a started message before the save, a success message
 * with the groups the write model returns, or a failure message with the exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
	   public class SaveMineralGroup : AsyncAction<AppState>
	{
		   public const string Type = "SaveMineralGroup";

		   private readonly string _projectId;

		   private readonly string _boreholeId;

		   private readonly IMineralGroupLookupWriteModel _writeModel;

		   private readonly DisplayMineralGroup _displayMineralGroup;

		   public SaveMineralGroup(string projectId, string boreholeId, DisplayMineralGroup displayMineralGroup, IMineralGroupLookupWriteModel writeModel)
		       : base("SaveMineralGroup")
		   {
			      _projectId = projectId;
			      _boreholeId = boreholeId;
			      _writeModel = writeModel;
			      _displayMineralGroup = displayMineralGroup;
		   }

		   public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
		   {
			      dispatch(new SaveMineralGroupStarted(_projectId, _boreholeId));

			      try
			      {
				         // The conversion sits inside the try, so an exception it throws is
				         // reported through the failure message just like a failed save.
				         var mineralGroup = _displayMineralGroup.ToMineralGroup();

				         var savedMineralGroups = await _writeModel.AddMineralGroup(_projectId, mineralGroup);

				         // The success message carries the write model's returned groups rather
				         // than the single group that was sent.
				         dispatch(new SaveMineralGroupSuccess(_projectId, _boreholeId, savedMineralGroups));
			      }
			      catch (Exception ex)
			      {
				         // Dispatch a failure mesage
				         dispatch(new SaveMineralGroupFailure(_projectId, _boreholeId, ex));
			      }
		   }
	}
}
