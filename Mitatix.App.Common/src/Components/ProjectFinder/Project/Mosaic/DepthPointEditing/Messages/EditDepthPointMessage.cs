/*
 * Message for editing an existing depth point. It carries the project, borehole and box ids, the
 * point coordinates, the point's Id and its value, plus any filter sensors. Value stays a string
 * here, whereas SaveDepthPoint takes the parsed double.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public class EditDepthPointMessage : Message, IBoreholeSpecific, IBoxSpecific
    {
        public const string Type = "EditDepthPointMessage";

        public EditDepthPointMessage(
            string projectId, string boreholeId, string boxId, double pointX, double pointY, string id, string value,
            IReadOnlyList<Sensor> sensors = null)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            PointX = pointX;
            PointY = pointY;
            Id = id;
            Value = value;
            Sensors = sensors;
        }

        public string BoreholeId { get; }
        public string BoxId { get; }
        public double PointX { get; }
        public double PointY { get; }
        public string Id { get; }
        public string Value { get; }
        public string ProjectId { get; }
        public IReadOnlyList<Sensor> Sensors { get; }
    }
}
