/*
 * Averaging method that hands the points to the shared simple moving average routine, giving it a
 * window width in x units.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.SpatialDataAnalysis.Average;

namespace Mitatix.App.Common.General.SpatialDataAnalysis.Average
{
    class SimpleMovingAverage : IAverageMethod
    {

        public String Name => "Simple Moving Average";

        public bool RequiresMovingAverageWindowSize => true;
        public int MovingAverageWindowSize { get; set; } = 15;

        public bool RequiresAlphaValue { get; }
        public double AlphaValue { get; set; } = 2;
        public double Interval { get; set; } = 0.1;

        public List<KeyValuePair<double, double>> Average(IEnumerable<KeyValuePair<double, double>> items)
        {
            // Width is Interval times MovingAverageWindowSize, so the defaults 0.1 and 15 give
            // 1.5.
            return StatisticalAnalysis.SimpleMovingAverage(items, Interval * MovingAverageWindowSize);
        }
    }
}
