/*
 * Loads the editable depth points of one box from the metadata service. It reports the result as a
 * Started message followed by either a Success or a Failed message, each keyed by box id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public class FetchBoxDepthPoints : AsyncAction<AppState>
    {
        public const string Type = "FetchBoxDepthPoints";

        private readonly string _boxId;

        private readonly IBoxMetaDataReadModel _metadataReadModel;

        public FetchBoxDepthPoints(
            string boxId,
            IBoxMetaDataReadModel metadataReadModel) : base(Type)
        {
            _boxId = boxId;
            _metadataReadModel = metadataReadModel;
        }

        public override async Task Execute(
            Action<Message> dispatch, 
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            dispatch(new FetchBoxDepthPointsStarted(_boxId));

            try
            {
                var depthPoints = await _metadataReadModel.BoxDepthPointEditing(_boxId);
                // The success message is stamped with the local DateTime.Now taken when the data
                // arrived, not when the fetch began.
                dispatch(new FetchBoxDepthPointsSuccess(_boxId, depthPoints, DateTime.Now));
            }
            catch (Exception e)
            {
                // Every error, HTTP or not, is passed on unchanged; unlike the save and delete
                // actions, there is no 403 translation here.
                dispatch(new FetchBoxDepthPointsFailed(_boxId, e));
            }
        }
    }
}
