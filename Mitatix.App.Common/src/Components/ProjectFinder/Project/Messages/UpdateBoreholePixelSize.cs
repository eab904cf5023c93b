/*
 * Sends a new pixel size for one borehole to the metadata service and reports the outcome as
 * messages. It dispatches Started first, then Success or Failed. Failure arrives two ways: the
 * service may return an exception object, or it may throw. Both produce the same Failed message,
 * which carries the ids and the attempted pixel size. The ids, service and value are all fixed at
 * construction.
 */
using Mitatix.App.Common.Redux;
using System.Threading.Tasks;
using System;
using System.Threading;
using IXTADOR.Shared.Services.BoreholeMetadataService;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class UpdateBoreholePixelSize : AsyncAction<AppState>
    {
        public const string Type = "UpdateBoreholePixelSize";

        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly IBoreholeMetadataService _boreholeMetadataService;
        private readonly double _pixelSize;

        public UpdateBoreholePixelSize(string projectId, string boreholeId, IBoreholeMetadataService boreholeMetadataService, double pixelSize) : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _boreholeMetadataService = boreholeMetadataService;
            _pixelSize = pixelSize;
        }

        public async override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new UpdateBoreholePixelSizeStarted(_projectId, _boreholeId));

            try
            {
                // The service reports failure by returning a non-null exception, so a null result
                // is the only path to Success.
                var exception = await _boreholeMetadataService.UpdateBoreholePixelSize(_projectId, _boreholeId, _pixelSize);

                if (exception != null)
                {
                    dispatch(new UpdateBoreholePixelSizeFailed(_projectId, _boreholeId, exception, _pixelSize));
                }
                else
                {
                    dispatch(new UpdateBoreholePixelSizeSuccess(_projectId, _boreholeId, _pixelSize));
                }
            }
            catch (Exception exception)
            {
                // A thrown exception is folded into the same Failed message as a returned one, so
                // Execute does not rethrow.
                dispatch(new UpdateBoreholePixelSizeFailed(_projectId, _boreholeId, exception, _pixelSize));
            }
        }
    }
}
