/*
 * Pass-through averaging method: Average returns the input points unchanged as a list, and it
 * reports needing no window size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General.SpatialDataAnalysis.Average;

namespace Mitatix.App.Common.General.SpatialDataAnalysis.Average
{
    public class None : IAverageMethod
    {
        public String Name => "None";

        public bool RequiresMovingAverageWindowSize => false;

        /// <summary>
        /// Assigning a window size has no effect; reads always return 0.
        /// </summary>
        public int MovingAverageWindowSize { get => 0; set { } }

        public bool RequiresAlphaValue { get; }
        public double AlphaValue { get; set; } = 2;
        public double Interval { get; set; } = 0;

        public List<KeyValuePair<double, double>> Average(IEnumerable<KeyValuePair<double, double>> items)
        {
            return items.ToList();
        }
    }
}
