/*
 * Message recording where a new depth point was placed on a box image: the project, borehole and
 * box ids and the point coordinates. It can also carry the sensors of the active filter. Its Type
 * constant is passed to the base Message as its identifier.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public class AddDepthPointMessage : Message, IBoreholeSpecific, IBoxSpecific
    {
        public const string Type = "AddDepthPointMessage";

        public AddDepthPointMessage(
            string projectId, string boreholeId, string boxId, double pointX, double pointY,
            IReadOnlyList<Sensor> sensors = null)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            PointX = pointX;
            PointY = pointY;
            Sensors = sensors;
        }

        public string BoreholeId { get; }
        public string BoxId { get; }
        public double PointX { get; }
        public double PointY { get; }
        public string ProjectId { get; }
        public IReadOnlyList<Sensor> Sensors { get; }
    }
}
