/*
 * Sends a new project-wide pixel size to the metadata service and reports the result as messages.
 * It dispatches Started, then Success or Failed. As in the borehole-level update, failure is
 * signalled either by a returned exception or by a throw, and both yield a Failed message with the
 * attempted value.
 */
using Mitatix.App.Common.Redux;
using System.Threading.Tasks;
using System;
using System.Threading;
using IXTADOR.Shared.Services.BoreholeMetadataService;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class UpdatePixelSize : AsyncAction<AppState>
    {
        public const string Type = "UpdagtePixelSize";

        private readonly string _projectId;
        private readonly IBoreholeMetadataService _boreholeMetadataService;
        private readonly double _pixelSize;

        public UpdatePixelSize(string projectId, IBoreholeMetadataService boreholeMetadataService, double pixelSize) : base(Type)
        {
            _projectId = projectId;
            _boreholeMetadataService = boreholeMetadataService;
            _pixelSize = pixelSize;
        }

        public async override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new UpdatePixelSizeStarted(_projectId));

            try
            {
                // A non-null return value means the update failed, and only a null result leads to
                // Success.
                var exception = await _boreholeMetadataService.UpdateProjectPixelSize(_projectId, _pixelSize);

                if (exception != null)
                {
                    dispatch(new UpdatePixelSizeFailed(_projectId, exception, _pixelSize));
                }
                else
                {
                    dispatch(new UpdatePixelSizeSuccess(_projectId, _pixelSize));
                }
            }
            catch (Exception exception)
            {
                // Thrown exceptions produce the same Failed message as returned ones, so nothing
                // propagates out of Execute.
                dispatch(new UpdatePixelSizeFailed(_projectId, exception, _pixelSize));
            }
        }
    }
}
