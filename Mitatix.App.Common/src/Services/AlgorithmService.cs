using System;
using System.Linq;
using System.Collections.Generic;

namespace Mitatix.App.Common.Services
{
    public class AlgorithmService
    {
        public class Line
        {
            public Line(Tuple<double, double> start, Tuple<double, double> end)
            {
                this.X1 = start.Item1;
                this.Y1 = start.Item2;

                this.X2 = end.Item1;
                this.Y2 = end.Item2;
            }

            public double X1 { get; }

            public double X2 { get; }

            public double Y1 { get; }

            public double Y2 { get; }
        }

        /// <summary>
        /// Keys are x and values are y; the input is enumerated twice, once to count and once to
        /// copy.
        /// </summary>
        public static IEnumerable<KeyValuePair<double, double>> DouglasPeucker(IEnumerable<KeyValuePair<double, double>> PointList, double epsilon)
        {
            var points = new Tuple<double, double>[PointList.Count()];

            var i = 0;
            foreach (var point in PointList)
            {
                points[i] = new Tuple<double, double>(point.Key, point.Value);
                i++;
            }

            var pointListOfTuple = DouglasPeucker(points, epsilon);

            var pointListOfKeyValues = new List<KeyValuePair<double, double>> { };

            foreach (var pointOfTuple in pointListOfTuple)
            {
                pointListOfKeyValues.Add(new KeyValuePair<double, double>(pointOfTuple.Item1, pointOfTuple.Item2));
            }

            return pointListOfKeyValues;
        }

        /// <summary>
        /// Ramer-Douglas-Peucker: keeps the endpoints and splits at the farthest interior point
        /// while it lies more than epsilon from the chord.
        /// </summary>
        public static Tuple<double, double>[] DouglasPeucker(Tuple<double, double>[] PointList, double epsilon)
        {
            // Find the point with the maximum distance
            double dmax = 0.0;
            int index = 0;
            int end = PointList.Length - 1;
            // Only interior points are measured; with two points or fewer the loop does not run
            // and dmax stays 0.
            for (int i = 1; i < end; i++)
            {
                double d = PerpendicularDistance(PointList[i], new Line(PointList[0], PointList[end]));
                if (d > dmax)
                {
                    index = i;
                    dmax = d;
                }
            }
            // If max distance is greater than epsilon, recursively simplify
            if (dmax > epsilon)
            {
                // Recursive call
                Tuple<double, double>[] recResults1 = new Tuple<double, double>[index + 1];
                // The split point ends the first half and starts the second, so it is kept once
                // by dropping it from the first half when the results are joined.
                Array.Copy(PointList, 0, recResults1, 0, index + 1);

                Tuple<double, double>[] recResults2 = new Tuple<double, double>[PointList.Length - index];
                Array.Copy(PointList, index, recResults2, 0, PointList.Length - index);

                Tuple<double, double>[] recResults1b = DouglasPeucker(recResults1, epsilon);
                Tuple<double, double>[] recResults2b = DouglasPeucker(recResults2, epsilon);

                // Build the result list

                Tuple<double, double>[] result = new Tuple<double, double>[recResults1b.Length - 1 + recResults2b.Length];

                Array.Copy(recResults1b, result, recResults1b.Length - 1);
                Array.Copy(recResults2b, 0, result, recResults1b.Length - 1, recResults2b.Length);
                return result;
            }

            Tuple<double, double>[] values;

            // A single point comes back duplicated, so every call with points returns exactly two
            // points when it does not split; no points give an empty result.
            if (end < 0)
            {
                values = PointList;
            }
            else if (end == 0)
            {
                values = new Tuple<double, double>[2] { PointList[0], PointList[0] };
            }
            else
            {
                values = new Tuple<double, double>[2] { PointList[0], PointList[end] };
            }


            return values;
        }

        /// <summary>
        /// Distance of the point from the infinite line through the two ends, not from the segment.
        /// Example: point (1,1), line (0,0)-(2,0) gives |0*1 - 2*1 + 0 - 0| / 2 = 1.
        /// </summary>
        public static double PerpendicularDistance(Tuple<double, double> point, Line line)
        {
            // Area = |(1/2)(x1y2 + x2y3 + x3y1 - x2y1 - x3y2 - x1y3)|   *Area of triangle
            // Base = v((x1-x2)²+(x1-x2)²)                               *Base of Triangle*
            // Area = .5*Base*H                                          *Solve for height
            // Height = Area/.5/Base

            double x = point.Item1, y = point.Item2, x0 = line.X1, y0 = line.Y1, x1 = line.X2, y1 = line.Y2;

            // When both line ends coincide the divisor is 0, and the result is NaN or infinity.
            var result = Math.Abs((y1 - y0) * x - (x1 - x0) * y + x1 * y0 - y1 * x0) / Math.Sqrt((y1 - y0) * (y1 - y0) + (x1 - x0) * (x1 - x0));

            return result;
        }
    }
}
