/*
 * Asks the borehole metadata service to unlock one annotation group instance, identified by its
 * project, borehole and group ids. The service is resolved from the MvvmCross container each time
 * the action runs. No messages are dispatched, and an exception from resolving the service or from
 * the call is caught and discarded, so the task always completes normally.
 */
using MvvmCross.Platform;
using System;
using System.Threading;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
	public class UnlockAnnotationGroupInstanceAction : AsyncAction<AppState>
	{
		public const string Type = nameof(UnlockAnnotationGroupInstanceAction);

		private readonly string _projectId;
		private readonly string _boreholeId;
        private readonly string _groupId;

		public UnlockAnnotationGroupInstanceAction(string projectId, string boreholeId, string annotaitonGroupId)
			: base(nameof(UnlockAnnotationGroupInstanceAction))
		{
			_projectId = projectId;
            _groupId = annotaitonGroupId;
			_boreholeId = boreholeId;
		}

		public override async System.Threading.Tasks.Task Execute (Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
		{
            try
            {
                //create request
                var boreholeMetaDataService = Mvx.Resolve<IBoreholeMetadataService>();

                // The response is not read, so finishing this await is the only effect.
                var response = await boreholeMetaDataService.UnlockAnnotationCollection(new AnnotationGroupInstance(){
                    AnnotationGroupId = this._groupId,
                    BoreholeId = this._boreholeId,
                    ProjectId = this._projectId
                });
            }
            catch (Exception ex)
            {
                // General unlock error
            }
		}
	}
}
