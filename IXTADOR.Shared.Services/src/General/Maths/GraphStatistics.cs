/*
 * Computes, for a series of points, a moving average with a band of plus and minus one standard
 * deviation. Window membership is set by distance along x, and the stats stop at gaps and NaN
 * values. A linked list acts as a sliding window. Points leave from the front once they fall below
 * the lower bound and join at the back once they fall under the upper bound. For each point,
 * GetWindowWithoutGaps cuts out the unbroken run around it. Its values feed
 * MovingStatisticsResult.Add, which keeps four parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.General.Maths;

public static class GraphStatistics
{
    public static MovingStatisticsResult CalculateMovingMetrics(IList<double> xValues, IList<double> yValues, double windowSize)
    {
        // Null input, or x and y lists of different lengths, gives null rather than an exception.
        if (xValues == null || yValues == null || yValues.Count != xValues.Count)
        {
            return null;
        }

        // Neighbouring x values further apart than 2.2 times the value from GetInterval count as a
        // gap. If the interval is 1, then x = 3 followed by x = 6 is a gap.
        var gapSize = StatisticalAnalysis.GetInterval(xValues) * 2.2;
        var halfWindow = windowSize / 2;

        var results = new MovingStatisticsResult();
        var storedValues = new LinkedList<KeyValuePair<double, double>>();
        var index = 0;
        
        for (var i = 0; i < xValues.Count; i++)
        {
            var xValue = xValues[i];
            var yValue = yValues[i];

            if (double.IsNaN(yValue))
            {
                // A NaN y gives a NaN row at its x, so the output keeps one entry for each input
                // point.
                results.Add(xValue, double.NaN, double.NaN, double.NaN);
                continue;
            }

            // Two NaN rows are placed just inside the gap, for example at 3.000001 and 5.999999,
            // so a line drawn through the results breaks there.
            if (i > 0 && !double.IsNaN(yValues[i-1]) && HasGap(xValues[i - 1], xValue, gapSize))
            {
                results.Add(xValues[i - 1] + .000001, double.NaN, double.NaN, double.NaN);
                results.Add(xValue - .000001, double.NaN, double.NaN, double.NaN);
            }

            // The 1e-6 margin keeps points lying exactly on the window edge. With windowSize 4 at
            // x = 10, points from 8 to 12 stay in.
            var upperLimit = xValue + halfWindow + .000001;
            var lowerLimit = xValue - halfWindow - .000001;

            if (storedValues.Count > 0)
            {
                var firstNode = storedValues.First.Value;
                // Points are dropped from the front while below the lower bound. The count check
                // stops the loop before First would become null.
                while (firstNode.Key < lowerLimit)
                {
                    storedValues.RemoveFirst();
                    if (storedValues.Count == 0)
                    {
                        break;
                    }
                    firstNode = storedValues.First.Value;
                }
            }

            if (index < xValues.Count)
            {
                var nextEntry = new KeyValuePair<double, double>(xValues[index], yValues[index]);
                // index only moves forward, so each point is added to the window once, in list
                // order. This includes NaN points, which are filtered out in the next step.
                while (nextEntry.Key < upperLimit)
                {
                    storedValues.AddLast(nextEntry);
                    index++;
                    if (index >= xValues.Count)
                    {
                        break;
                    }
                    nextEntry = new KeyValuePair<double, double>(xValues[index], yValues[index]);
                }
            }

            if (storedValues.Count != 0)
            {
                // Only the unbroken run around the current point is used, so values from across a
                // gap never mix.
                var windowWithoutGaps = GetWindowWithoutGaps(storedValues, xValue, yValue, gapSize);
            
                var average = windowWithoutGaps.Average(pair => pair.Value);

                var differenceSum = 0d;
                foreach (var pair in windowWithoutGaps)
                {
                    var difference = pair.Value - average;
                    differenceSum += (difference * difference);
                }

                // This is the population standard deviation: the square root of the mean squared
                // distance from the average.
                var meanSquaredError = Math.Sqrt(differenceSum / windowWithoutGaps.Count);
                
                var low = average - meanSquaredError;
                var high = average + meanSquaredError;

                // The arguments go in the order average, high, low.
                results.Add(xValue, average, high, low);
            }
        }
        return results;
    }

    /// <summary>
    /// Starting from the current point, this walks left and then right. It adds neighbours until it
    /// reaches a NaN value, a gap or the end of the window. The result is always an unbroken run
    /// that contains the current point.
    /// </summary>
    private static LinkedList<KeyValuePair<double, double>> GetWindowWithoutGaps(LinkedList<KeyValuePair<double, double>> window, double x, double y, double gapSize)
    {
        var selection = new LinkedList<KeyValuePair<double, double>>();
        // Find returns the first node equal to this x and y pair. If the same pair appears twice,
        // the walk starts at the earlier one.
        var entry = window.Find(new KeyValuePair<double, double>(x, y));
        selection.AddLast(entry.Value);
        var node = entry;
        LinkedListNode<KeyValuePair<double, double>> previousNode = null;

        // The loop bound only limits the walk. It ends early at the list's start, at a NaN value
        // or at a gap.
        for (var i = 0; i < window.Count; i++)
        {
            previousNode = node.Previous;
            if (previousNode == null)
            {
                break;
            }
            
            if (double.IsNaN(previousNode.Value.Value) || HasGap(previousNode.Value, node.Value, gapSize))
            {
                break;
            }
            
            selection.AddFirst(previousNode.Value);
            node = previousNode;
        }
        
        LinkedListNode<KeyValuePair<double, double>> nextNode = null;
        node = entry;
        
        for (var i = 0; i < window.Count; i++)
        {
            nextNode = node.Next;
            if (nextNode == null)
            {
                break;
            }
            
            if (double.IsNaN(nextNode.Value.Value) || HasGap(node.Value, nextNode.Value, gapSize))
            {
                break;
            }
            
            selection.AddLast(nextNode.Value);
            node = nextNode;
        }

        return selection;
    }

    private static bool HasGap(KeyValuePair<double, double> node1, KeyValuePair<double, double> node2, double gapSize)
    {
        var x1 = node1.Key;
        var x2 = node2.Key;
        return HasGap(x1, x2, gapSize);
    }
    
    /// <summary>
    /// Gaps are tested on the absolute difference, so the order of x1 and x2 does not matter.
    /// </summary>
    private static bool HasGap(double x1, double x2, double gapSize)
    {
        return Math.Abs(x2 - x1) > gapSize;
    }
}

/// <summary>
/// The four lists share one index: entry i of each list belongs to XValues[i].
/// </summary>
public class MovingStatisticsResult
{
    public List<double> XValues { get; } = new List<double>();
    public List<double> MovingAverage { get; } = new List<double>();
    public List<double> MovingLowStandardDeviation { get; } = new List<double>();
    public List<double> MovingHighStandardDeviation { get; } = new List<double>();

    public void Add(double x, double average, double high, double low)
    {
        XValues.Add(x);
        MovingAverage.Add(average);
        MovingLowStandardDeviation.Add(low);
        MovingHighStandardDeviation.Add(high);
    }
}

/// <summary>
/// Its constructor takes low before high, unlike MovingStatisticsResult.Add.
/// </summary>
public class MovingStatisticsProperty
{
    public MovingStatisticsProperty (double average, double low, double high)
    {
        Average = average;
        LowStandardDeviation = low;
        HighStandardDeviation = high;
    }

    public double Average { get; set; }
    public double LowStandardDeviation { get; set; }
    public double HighStandardDeviation { get; set; }
}
