/*
 * Smooths a series of (x, y) points by sliding a fixed-width window along x and, at each point,
 * taking a mean of the window's points weighted to fall off exponentially with distance from that
 * point. Average splits the pairs into parallel arrays and sets the window width to
 * MovingAverageWindowSize times Interval. The static calculation keeps the window in a linked
 * list, removing points from the front and appending from the input as x grows, so input is
 * expected sorted by increasing x.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General.SpatialDataAnalysis.Average;

namespace Mitatix.App.Common.General.SpatialDataAnalysis.Average
{
    class ExponentialMovingAverage : IAverageMethod
    {

        public String Name => "Exponential Moving Average";

        public bool RequiresMovingAverageWindowSize => true;
        public int MovingAverageWindowSize { get; set; } = 25;

        public bool RequiresAlphaValue { get; } = true;
        public double AlphaValue { get; set; } = 1.25;
        /// <summary>
        /// Interval must be set to a positive value: with the default 0 the window has zero width
        /// and distances are divided by zero, so no usable averages come out.
        /// </summary>
        public double Interval { get; set; } = 0;


        public List<KeyValuePair<double, double>> Average(IEnumerable<KeyValuePair<double, double>> items)
        {
            // E.g. a window size of 25 and an Interval of 0.1 give a window 2.5 wide, 1.25 either
            // side of each x.
            return CalculateExponentialMovingAverage(items.Select(x => x.Key).ToArray(), items.Select(x => x.Value).ToArray(), MovingAverageWindowSize * Interval, AlphaValue, Interval);
        }
        public static List<KeyValuePair<double, double>> CalculateExponentialMovingAverage(IList<double> xValues, IList<double> yValues, double windowSize, double alpha, double interval)
        {
            if (xValues == null || yValues == null || yValues.Count != xValues.Count)
            {
                // Null or mismatched inputs return null rather than throwing.
                return null;
            }

            double halfWindowSize = windowSize / 2;

            var output = new List<KeyValuePair<double, double>>();

            // Assumption: Input data for the window should be sorted in increasing order of x-coordinates.
            var window = new LinkedList<KeyValuePair<double, double>>();
            // Index of the next input point not yet offered to the window; it only moves forward,
            // so each point is appended at most once over the whole pass.
            var windowAddIndex = 0;

            for (int i = 0; i < xValues.Count; i++)
            {
                double x = xValues[i];
                if (double.IsNaN(yValues[i]))
                {
                    // A NaN y passes through as NaN at its x and is never added to the window.
                    output.Add(new KeyValuePair<double, double>(x, double.NaN));
                    continue;
                }

                double low = x - halfWindowSize;
                double high = x + halfWindowSize;

                // Exclude surplus entries from lower end of window.
                if (window.Count > 0)
                {
                    var first = window.First.Value;
                    // Removes points now below the window's lower edge; because x only grows, they
                    // can never come back into range.
                    while (first.Key < low)
                    {
                        window.RemoveFirst();
                        if (window.Count == 0)
                        {
                            break;
                        }
                        first = window.First.Value;
                    }
                }

                // Add entries to the upper end of the window.
                if (windowAddIndex < xValues.Count)
                {
                    var xyPoint = new KeyValuePair<double, double>(xValues[windowAddIndex], yValues[windowAddIndex]);
                    // Appends points strictly below the upper edge, so a point at exactly x plus
                    // half the width waits for a later x; NaN values are consumed but not added.
                    while (xyPoint.Key < high)
                    {
                        if (!double.IsNaN(xyPoint.Value))
                        {
                            window.AddLast(xyPoint);
                        }
                        windowAddIndex++;
                        if (windowAddIndex >= xValues.Count)
                        {
                            break;
                        }
                        xyPoint = new KeyValuePair<double, double>(xValues[windowAddIndex], yValues[windowAddIndex]);
                    }
                }

                // Average over the data in the window.
                if (window.Count == 0)
                {
                    // An empty window produces no output entry for this x, so the output can be
                    // shorter than the input.
                    continue;
                }
                // E.g. at x = 1.0 with window points (0.9, 4) and (1.0, 6), alpha 2 and interval
                // 0.1, the weights are 0.5 and 1 and the result is (2 + 6) / 1.5, about 5.33.
                double ema = ExpMovingAverage(window.ToArray(), x, alpha, interval);
                output.Add(new KeyValuePair<double, double>(x, ema));
            }

            return output;
        }

        private void UpdateWindow(LinkedList<KeyValuePair<double, double>> window, IList<double> xValues, IList<double> yValues, double low, double high, int startIndex, out int windowAddIndex)
        {
            windowAddIndex = startIndex;

            if (window.Count > 0)
            {
                var first = window.First.Value;
                while (first.Key < low)
                {
                    window.RemoveFirst();
                    if (window.Count == 0)
                    {
                        break;
                    }
                    first = window.First.Value;
                }
            }

            if (windowAddIndex < xValues.Count)
            {
                var xyPoint = new KeyValuePair<double, double>(xValues[windowAddIndex], yValues[windowAddIndex]);
                while (xyPoint.Key < high)
                {
                    if (!double.IsNaN(xyPoint.Value) && xyPoint.Value > 0)
                    {
                        window.AddLast(xyPoint);
                    }
                    windowAddIndex++;
                    if (windowAddIndex >= xValues.Count)
                    {
                        break;
                    }
                    xyPoint = new KeyValuePair<double, double>(xValues[windowAddIndex], yValues[windowAddIndex]);
                }
            }
        }

        private static double ExpMovingAverage(IEnumerable<KeyValuePair<double, double>> data, double x, double alpha, double interval)
        {
            double sum = 0;
            double weightSum = 0;

            foreach (var entry in data)
            {
                // Distance from x in units of interval; the weight is alpha to the minus that, so
                // with alpha above 1 nearer points count more and the point at x itself weighs 1.
                var index = Math.Abs(x - entry.Key) / interval;
                var weight = Math.Pow(alpha, -index);

                sum += weight * entry.Value;
                weightSum += weight;
            }
            var avg = sum / weightSum;
            return avg;
        }
    }
}
