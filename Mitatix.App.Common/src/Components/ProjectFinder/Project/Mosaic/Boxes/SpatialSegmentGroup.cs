/*
 * Helper types for depth markers on a box. A segment group files segments under one sensor key and
 * computes the depth range they cover. Display entries pair a label with a depth, and marker
 * models carry position, size and colour. Marker colours come from a fixed five-colour palette
 * picked by index.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

// ReSharper disable once CheckNamespace
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    internal class SpatialSegmentGroup
    {
        private const string BaseSensorKey = "Base";

        public SpatialSegmentGroup(string sensorKey, IReadOnlyCollection<ISegment> segments)
        {
            // A null, empty or whitespace key becomes "Base", so all unkeyed groups share one key.
            SensorKey = string.IsNullOrWhiteSpace(sensorKey) ? BaseSensorKey : sensorKey;
            // A null list becomes empty, so Segments is never null.
            Segments = segments ?? new List<ISegment>();
            // The sensor grouping comes from the first segment only; with no segments it is null.
            SensorGrouping = Segments.FirstOrDefault()?.Sensors;
            // With no segments StartDepth and EndDepth stay null instead of Min/Max throwing on an
            // empty sequence.
            if (Segments.Count > 0)
            {
                StartDepth = Segments.Min(x => x.StartDepth);
                EndDepth = Segments.Max(x => x.EndDepth);
            }
        }

        public string SensorKey { get; }
        public IReadOnlyCollection<ISegment> Segments { get; }
        public IReadOnlyCollection<Sensor> SensorGrouping { get; }

        public double? StartDepth { get; }
        public double? EndDepth { get; }
    }

    public class DepthIndicatorDisplayModel
    {
        public double PercentX { get; set; }
        public double PercentY { get; set; }
        public double SegmentSize { get; set; }
        public IXTADOR.Shared.Services.General.Colour.IHaveColour Colour { get; set; }
    }

    internal class DepthDisplayEntry
    {
        public DepthDisplayEntry(string label, double depth)
        {
            Label = label;
            Depth = depth;
        }

        public string Label { get; }
        public double Depth { get; }
    }

    internal class DepthIndicatorColourResolver
    {
        private static readonly IXTADOR.Shared.Services.General.Colour.IHaveColour[] Palette =
        {
            new IXTADOR.Shared.Services.General.Colour.HaveColour {R = 255, G = 255, B = 0},
            new IXTADOR.Shared.Services.General.Colour.HaveColour {R = 0, G = 255, B = 255},
            new IXTADOR.Shared.Services.General.Colour.HaveColour {R = 255, G = 0, B = 255},
            new IXTADOR.Shared.Services.General.Colour.HaveColour {R = 0, G = 255, B = 0},
            new IXTADOR.Shared.Services.General.Colour.HaveColour {R = 255, G = 165, B = 0}
        };

        // ReSharper disable once UnusedParameter.Local
        public IXTADOR.Shared.Services.General.Colour.IHaveColour ResolveColour(int index, string sensorKey)
        {
            // Negative indices use the first colour; others wrap over the five entries, e.g. index
            // 7 gives 7 % 5 = 2, the third colour. sensorKey does not affect the result.
            if (index < 0)
            {
                index = 0;
            }

            return Palette[index % Palette.Length];
        }
    }
}
