/*
 * Creates or updates one depth point on a box. Execute maps the action's fields into a server
 * transfer object, sends it through the box metadata service, and dispatches Started followed by
 * either Success with the point the server returned or Failed. The mapping fixes the colour fields
 * and editability, so only the ids, position, depth value and sensors come from the caller. The
 * three message classes hold the box id plus either the saved point or the error.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public class SaveDepthPoint : AsyncAction<AppState>
    {
        public const string Type = "SaveDepthPoint";

        private readonly IBoxMetaDataReadModel _boxMetaDataReadModel;

        public string ProjectId { get; }

        public string BoreholeId { get; }

        public string BoxId { get; }

        /// <summary>
        /// X and Y are sent as DepthPointPercX and DepthPointPercY on the server object.
        /// </summary>
        public double X { get; }

        public double Y { get; }

        public double DepthPointValue { get; }

        public string DepthPointId { get; }

        /// <summary>
        /// Optional; when left null it is sent to the service as null.
        /// </summary>
        public IReadOnlyList<Sensor> Sensors { get; }

        /// <summary>
        /// depthPointId comes first here, ahead of projectId and unlike the property order, so
        /// positional calls must follow this parameter order.
        /// </summary>
        public SaveDepthPoint(
            string depthPointId,
            string projectId,
            string boreholeId,
            string boxId,
            double x,
            double y,
            double depthPointValue,
            IBoxMetaDataReadModel boxMetaDataReadModel,
            IReadOnlyList<Sensor> sensors = null) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            X = x;
            Y = y;
            DepthPointValue = depthPointValue;
            DepthPointId = depthPointId;
            Sensors = sensors;
            _boxMetaDataReadModel = boxMetaDataReadModel;
        }

        public override async Task Execute(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            // Dispatched before the mapping and the service call, so Started always comes before
            // the outcome.
            dispatch(new SaveDepthPointStarted(BoxId));

            try
            {
                BoxDepthPointEditing depthPoint = MapSystemDepthPointBackToServer(
                    DepthPointId,
                    ProjectId,
                    BoreholeId,
                    BoxId,
                    X,
                    Y,
                    DepthPointValue,
                    Sensors);

                BoxDepthPointEditing savedPoint =
                    await _boxMetaDataReadModel.BoxDepthPointCreateOrUpdate(depthPoint);

                // Success carries the object the service returned rather than the one built
                // locally.
                dispatch(new SaveDepthPointSuccess(BoxId, savedPoint));
            }
            catch (HttpFailureResponse e)
            {
                // A 403 becomes a readable message saying the box does not accept depth points.
                // Other HTTP failures are passed on unchanged.
                if (e.Code == HttpStatusCode.Forbidden)
                {
                    dispatch(new SaveDepthPointFailed(
                        BoxId,
                        new Exception("Depth points cannot be added to this box.")));
                }
                else
                {
                    dispatch(new SaveDepthPointFailed(BoxId, e));
                }
            }
            catch (Exception e)
            {
                // Any other error, including one thrown while building the object, is reported as
                // Failed.
                dispatch(new SaveDepthPointFailed(BoxId, e));
            }
        }

        /// <summary>
        /// Copies the ids, position, depth value and sensors one to one. It then sets R, G and B to
        /// zero, RgbHex to the fixed string shown and CanEdit to true, whatever the caller passed.
        /// </summary>
        private static BoxDepthPointEditing MapSystemDepthPointBackToServer(
            string depthPointId,
            string projectId,
            string boreholeId,
            string boxId,
            double x,
            double y,
            double depthPointValue,
            IReadOnlyList<Sensor> sensors)
        {
            return new BoxDepthPointEditing
            {
                DepthPointId = depthPointId,
                ProjectId = projectId,
                BoreholeId = boreholeId,
                BoxId = boxId,
                DepthPointPercX = x,
                DepthPointPercY = y,
                DepthValue = depthPointValue,

                R = 0,
                G = 0,
                B = 0,
                RgbHex = "#ff0000",

                CanEdit = true,
                Sensors = sensors
            };
        }
    }

    /// <summary>
    /// Exception is either the caught error or, for a 403, a replacement carrying readable text.
    /// </summary>
    public class SaveDepthPointFailed : Message, Boxes.Messages.IBoxSpecific
    {
        public const string Type = "SaveDepthPointFailed";

        public SaveDepthPointFailed(string boxId, Exception exception) : base(Type)
        {
            BoxId = boxId;
            Exception = exception;
        }

        public string BoxId { get; }
        
        public Exception Exception { get; }
    }

    public class SaveDepthPointStarted : Message, Boxes.Messages.IBoxSpecific
    {
        public const string Type = "SaveDepthPointStarted";

        public SaveDepthPointStarted(string boxId) : base(Type)
        {
            BoxId = boxId;
        }

        public string BoxId { get; }
    }

    public class SaveDepthPointSuccess : Message, Boxes.Messages.IBoxSpecific
    {
        public const string Type = "SaveDepthPointSuccess";

        public SaveDepthPointSuccess(string boxId, BoxDepthPointEditing depthPoint) : base(Type)
        {
            BoxId = boxId;
            // The point kept here is the copy the service returned.
            DepthPoint = depthPoint;
        }

        public string BoxId { get; }

        public BoxDepthPointEditing DepthPoint { get; }
    }
}
