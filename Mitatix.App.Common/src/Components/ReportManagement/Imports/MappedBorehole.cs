/*
 * Mutable holder that pairs a BoreholeInfo with a BoreholeIdentifier and a settable callback
 * taking a MappedBorehole.
 */
using System;

namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
    public class MappedBorehole
    {
        public BoreholeInfo Borehole { get; set; }

        public BoreholeIdentifier Identifier { get; set; }

        public Action<MappedBorehole> UnmapAction { get; set; }
    }
}
