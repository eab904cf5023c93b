/*
 * Mutable segment record used in depth editing: pixel and percent bounds, depths, colour, sensors,
 * and per-segment errors and warnings, plus derived views for the name, the depth order under box
 * rotation and a sensor key.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class EditableSegment : IEditableSegment, ISegment
    {

        public string _id { get; set; }
        public string BoxId { get; set; }
        public string BoreholeId { get; set; }
        public string ProjectId { get; set; }
        public string ClientId { get; set; }
        public double AverageBoreholeCoreRun { get; set; }
        public double AverageChannelsInBorehole { get; set; }
        public double AverageProjectPixelSize { get; set; }
        public int BlueColourValue { get; set; }
        public int ChannelsInBox { get; set; }
        public double EndDepth { get; set; }
        public int GreenColourValue { get; set; }
        public bool IsExcluded { get; set; }
        public bool InFeet { get; set; }
        public double PercentEndX { get; set; }
        public double PercentEndY { get; set; }
        public double PercentStartX { get; set; }
        public double PercentStartY { get; set; }
        public int PixelEndX { get; set; }
        public int PixelEndY { get; set; }
        public double PixelSizeMm { get; set; }
        public int PixelStartX { get; set; }
        public int PixelStartY { get; set; }
        public int RedColourValue { get; set; }
        public int SegmentWidth { get; set; }
        public double StartDepth { get; set; }
        public EditState Edited { get; set; }
        public bool RequiresRender { get; set; }
        /// <summary>
        /// Built from the box name and the order, e.g. BoxName B1 and Order 3 give B1_3, so it
        /// changes whenever either of them does.
        /// </summary>
        public string Name => $"{BoxName}_{Order}";
        /// <summary>
        /// Created with each segment and never replaced, so callers add and remove entries rather
        /// than assigning a new dictionary.
        /// </summary>
        public Dictionary<SegmentError, string> Errors { get; } = new Dictionary<SegmentError, string>();
        public Dictionary<SegmentWarning, string> Warnings { get; } = new Dictionary<SegmentWarning, string>();
        public int Order { get; set; }
        public string BoxName { get; set; }
        public IHaveColour Colour { get; set; }
        public int BoxRotation { get; set; }
        /// <summary>
        /// With BoxRotation exactly 90 the stored depths run backwards, so the actual start is
        /// EndDepth: StartDepth 10, EndDepth 12 and rotation 90 give ActualStartDepth 12, and
        /// setting it writes EndDepth. Any other rotation, 180 included, maps straight through.
        /// </summary>
        public double ActualStartDepth
        {
            get => BoxRotation == 90 ? EndDepth : StartDepth;
            set
            {
                if (BoxRotation == 90)
                    EndDepth = value;
                else
                    StartDepth = value;
            }
        }

        public double ActualEndDepth
        {
            get => BoxRotation == 90 ? StartDepth : EndDepth;
            set
            {
                if (BoxRotation == 90)
                    StartDepth = value;
                else
                    EndDepth = value;
            }
        }

        public List<Sensor> Sensors { get; set; }
        /// <summary>
        /// Left out of JSON; when there is no sensor list, the key falls back to Base.
        /// </summary>
        [JsonIgnore]
        public string SensorKey => Sensors != null
            ? Sensors.SensorArrayKey()
            : "Base";
    }
}
