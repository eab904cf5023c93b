/*
 * Computes a continuum-removed spectrum. It keeps the samples inside a wavelength window, or all
 * of them, and finds the convex hull of their reflectance values. It then divides each sample by
 * the upper hull line, or subtracts the lower hull line from it. Hull builds a closed loop of
 * vertex indices from four chains whose vertices Outliers finds recursively; the loop is then
 * walked edge by edge, rising edges giving the upper continuum and falling edges the lower one.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    public class ConvexHull
    {
        /// <summary>
        /// The string must hold an integer, which is cast straight to Sensor.
        /// </summary>
        public HyperspectralData ComputeHull(HyperspectralData hyperspectralGraphValues, string sensorID)
        {
            return ComputeHull(hyperspectralGraphValues, (Sensor)int.Parse(sensorID));
        }

        /// <summary>
        /// Uses the full wavelength span with limits off, so every sample is kept.
        /// </summary>
        public HyperspectralData ComputeHull(HyperspectralData hyperspectralGraphValues, Sensor sensor)
        {
            var waveLower = hyperspectralGraphValues.Wavelengths.Min();
            var waveUpper = hyperspectralGraphValues.Wavelengths.Max();
            return ComputeHull(hyperspectralGraphValues, waveLower, waveUpper, false, sensor);
        }

        public HyperspectralData ComputeHull(HyperspectralData hyperspectralGraphValues, double waveStart, double waveEnd, bool useLimits, Sensor sensor)
        {
            // With no wavelengths, a single zero sample is returned instead of a hull.
            if (hyperspectralGraphValues.Wavelengths == null)
            {
                double[] x = new double[] {0};
                return new HyperspectralData(x,x);
            }
                
            // handle gathers the kept reflectance values and xi their wavelengths; the two stay
            // aligned index for index, because hull indices address both arrays.
            double[] handle = null;
            int[] C = null;
            double[] y = null;
            double[] xi = null;
            xi = null;

            double[] X_Array = hyperspectralGraphValues.Wavelengths.ToArray();
            double[] Y_Array = hyperspectralGraphValues.Reflectance.ToArray();


            for (int iter = 0; iter <= X_Array.Length - 1; iter++)
            {
                // & binds tighter than |, so this reads (inside the window) or (limits off); with
                // useLimits false the bounds are ignored.
                if (X_Array[iter] >= waveStart & X_Array[iter] <= waveEnd | !useLimits)
                {
                    if (handle == null)
                    {
                        handle = new double[1];
                        xi = new double[1];
                    }
                    else
                    {
                        Array.Resize(ref handle, handle.Length + 1);
                        Array.Resize(ref xi, xi.Length + 1);
                    }
                    handle[handle.Length - 1] = Y_Array[iter];
                    xi[xi.Length - 1] = X_Array[iter];
                }
            }
            // C runs left to right along the upper hull, then back right to left along the lower
            // hull, and ends at 0 where it began.
            C = Hull(handle);

            if (C.Length != 0)
            {
                // Lwir_Owl spectra get the lower hull subtracted; other sensors are divided by the
                // upper hull and rescaled so their largest value is 100.
                if (sensor == Sensor.Lwir_Owl)
                {
                    y = (LowerDifference(handle, xi, C));
                }
                else
                {
                    y = UpperQuotient(handle, xi, C);
                    y = NormaliseTo100(y);
                }
            }
            else
            {
                y = new double[1];
                y[0] = 0;
                xi = new double[1];
                xi[0] = 0;
            }

            return new HyperspectralData(y,xi);
        }

        /// <summary>
        /// Uses only edges where the loop index rises (the upper hull): it fits the line through
        /// the two vertices in wavelength and reflectance and divides every sample between them,
        /// ends included, by it, so vertices come out as 1. Example: vertices (1000, 0.5) and
        /// (1100, 0.7) give slope 0.002 and offset -1.5, so 0.54 at 1050 becomes 0.54 / 0.6 = 0.9.
        /// </summary>
        private double[] UpperQuotient(double[] x, double[] wv, int[] C)
        {
            int i = 0;
            double slope = 0;
            double offset = 0;
            double[] quo = null;

            quo = new double[x.Length];
            for (int iter = 0; iter <= (C.Count() - 2); iter++)
            {
                if (C[(iter + 1)] > C[iter])
                {
                    slope = ((x[C[iter]] - x[C[(iter + 1)]]) / (wv[C[iter]] - wv[C[(iter + 1)]]));
                    offset = x[C[iter]] - slope * wv[C[iter]];
                    i = C[iter];
                    for (; i <= C[(iter + 1)]; i++)
                        quo[i] = ((x[i] / (slope * wv[i] + offset)));
                }
            }

            return quo;
        }

        /// <summary>
        /// Uses only falling edges (the lower hull), so the inner loop runs from the smaller index
        /// C[iter+1] up to C[iter]. Each sample's difference from the vertex line is scaled by
        /// 100/10000 and rounded to 3 decimals, and vertices give 0. Example: 2500 over a line
        /// value of 2000 gives 500 × 100 / 10000 = 5.
        /// </summary>
        private double[] LowerDifference(double[] x, double[] wv, int[] C)
        {
            int i = 0;
            double slope = 0;
            double offset = 0;
            double[] diff = null;


            diff = new double[x.Length];
            for (int iter = 0; iter <= (C.Count() - 2); iter++)
            {
                if (C[(iter + 1)] < C[iter])
                {
                    slope = (x[C[iter]] - x[C[(iter + 1)]]) / (wv[C[iter]] - wv[C[(iter + 1)]]);
                    offset = x[C[iter]] - slope * wv[C[iter]];
                    i = C[(iter + 1)];
                    for (; i <= C[iter]; i++)
                        diff[i] = Math.Round((((x[i] - (slope * wv[i] + offset))) * (100) / (10000)), 3);
                }
            }

            return diff;
        }

        private double[] LowerQuotient(double[] x, double[] wv, int[] C)
        {
            int i = 0;
            double slope = 0;
            double offset = 0;
            double[] quo = null;

            quo = new double[x.Length];
            for (int iter = 0; iter <= (C.Count() - 2); iter++)
            {
                if (C[(iter + 1)] < C[iter])
                {
                    slope = (x[C[iter]] - x[C[(iter + 1)]]) / (wv[C[iter]] - wv[C[(iter + 1)]]);
                    offset = x[C[iter]] - slope * wv[C[iter]];
                    i = C[(iter + 1)];
                    for (; i <= C[iter]; i++)
                        quo[i] = x[i] / (slope * wv[i] + offset);
                }
            }

            return quo;
        }

        /// <summary>
        /// Treats the array index, not the wavelength, as the horizontal axis. The highest and
        /// lowest interior values split the spectrum into upper chains (0 to max, max to last) and
        /// lower chains (min to last, 0 to min). It needs at least three values so the interior
        /// slice is not empty.
        /// </summary>
        private int[] Hull(double[] x)
        {
            int length = 0;
            int[] beginning = new int[4];
            double[] x1 = null;
            double max = 0;
            double min = 0;
            List<int> hullList = new List<int>();
            List<int> newpts;

            int[] upLeft = null;
            int[] upRight = null;
            int[] downLeft = null;
            int[] downRight = null;

            double[] upLeftValue = null;
            double[] upRightValue = null;
            double[] downLeftValue = null;
            double[] downRightValue = null;

            // x1 drops the first and last samples so the split points are interior; IndexOf finds
            // the first occurrence, and + 1 shifts it back into x's indexing.
            length = x.Length;
            x1 = new double[(length - 2)];
            Array.Copy(x, 1, x1, 0, (length - 2));
            max = x1.Max();
            min = x1.Min();


            beginning[0] = 0;
            beginning[1] = Array.IndexOf(x1, max) + 1;
            beginning[2] = x.Length - 1;
            beginning[3] = Array.IndexOf(x1, min) + 1;

            upLeft = new int[beginning[1] - beginning[0] + 1];
            upLeftValue = new double[beginning[1] - beginning[0] + 1];
            upRight = new int[beginning[2] - beginning[1] + 1];
            upRightValue = new double[beginning[2] - beginning[1] + 1];
            downLeft = new int[beginning[2] - beginning[3] + 1];
            downLeftValue = new double[beginning[2] - beginning[3] + 1];
            downRight = new int[beginning[3] - beginning[0] + 1];
            downRightValue = new double[beginning[3] - beginning[0] + 1];

            for (int iter = beginning[0]; iter <= beginning[1]; iter++)
            {
                upLeft[iter - beginning[0]] = iter;
                upLeftValue[iter - beginning[0]] = x[iter];
            }
            for (int iter = beginning[1]; iter <= beginning[2]; iter++)
            {
                upRight[iter - beginning[1]] = iter;
                upRightValue[iter - beginning[1]] = x[iter];
            }
            for (int iter = beginning[3]; iter <= beginning[2]; iter++)
            {
                downLeft[iter - beginning[3]] = iter;
                downLeftValue[iter - beginning[3]] = x[iter];
            }
            for (int iter = beginning[0]; iter <= beginning[3]; iter++)
            {
                downRight[iter - beginning[0]] = iter;
                downRightValue[iter - beginning[0]] = x[iter];
            }
            // Example: x = [1, 3, 2, 5, 4] splits at max index 3 and min index 2; only index 1
            // lies above the chord from (0, 1) to (3, 5), so the loop is [0, 1, 3, 4, 2, 0].
            hullList.Add(beginning[0]);
            hullList.AddRange(Outliers(upLeft, upLeftValue, true, new double[0]));
            hullList.Add(beginning[1]);
            hullList.AddRange(Outliers(upRight, upRightValue, true, new double[0]));
            hullList.Add(beginning[2]);

            // Outliers returns indices in rising order, so lower chains are reversed to keep the
            // loop running right to left.
            newpts = Outliers(downLeft, downLeftValue, false, new double[0]);
            newpts.Reverse();
            hullList.AddRange(newpts);
            hullList.Add(beginning[3]);

            newpts = Outliers(downRight, downRightValue, false, new double[0]);
            newpts.Reverse();
            hullList.AddRange(newpts);
            hullList.Add(beginning[0]);

            return hullList.ToArray();
        }

        /// <summary>
        /// t holds absolute indices in rising order and x their values. The reference line is the
        /// chord from first to last point, or the line through divline's two points, given as
        /// [valueA, valueB, indexA, indexB]. The farthest interior point strictly above it (test
        /// true) or below it (false) is a vertex, and the outliers on each side of it are searched
        /// again against the line joining it to that segment end. Vertices come back in rising
        /// order, never t's own ends.
        /// </summary>
        private List<int> Outliers(int[] t, double[] x, bool test, double[] divline)
        {
            int length = 0;

            double slope = 0;
            double offset = 0;
            double[] line = null;

            int i = 0;
            bool condition = false;

            double maxDist = 0;
            int pos = 0;
            int posLast = 0;

            List<int> outX = new List<int>();
            List<double> dist = new List<double>();
            List<int> subLeft = new List<int>();
            List<int> subRight = new List<int>();
            List<int> newpoints = new List<int>();
            List<int> t2 = new List<int>();
            List<int> t3 = new List<int>();
            List<double> x2 = new List<double>();
            List<double> x3 = new List<double>();

            length = t.Length;


            if (divline.Length == 0)
            {
                slope = (x[(length - 1)] - x[0]) / (t[(length - 1)] - t[0]);
                offset = x[0] - slope * t[0];
            }
            else
            {
                slope = ((divline[0] - divline[1]) / (divline[2] - divline[3]));
                offset = (divline[1] - slope * divline[3]);
            }

            line = new double[(length + 1)];
            for (int iter = 0; iter <= (length - 1); iter++)
                line[iter] = (slope * t[iter] + offset);

            // Distance is the vertical gap to the line, not the perpendicular one.
            for (i = 1; i <= (length - 2); i++)
            {
                if (test)
                {
                    condition = (x[i] > line[i]);
                }
                else
                {
                    condition = (x[i] < line[i]);
                }



                if (condition)
                {
                    outX.Add((i));
                    dist.Add((Math.Abs(x[i] - line[i])));
                }
            }

            // Nothing lies strictly beyond the line, so this segment adds no vertex.
            if (dist.Count == 0)
            {
                return newpoints;
            }
            maxDist = dist.Max();
            pos = dist.IndexOf(maxDist);

            posLast = outX.Count;


            // Both subsets include the farthest point, so it is an end of each recursive segment.
            for (i = 0; i <= pos; i++)
            {
                subLeft.Add(t[outX[i]]);
                x2.Add(x[outX[i]]);
            }
            for (i = pos; i <= posLast - 1; i++)
            {
                subRight.Add(t[outX[i]]);
                x3.Add(x[outX[i]]);
            }


            if (posLast != 0)
            {
                if (posLast == 1)
                {
                    newpoints.Add(t[outX[pos]]);
                }
                else
                {
                    // When the farthest point sits right after the first point no outliers lie
                    // left of it, so only the right side is searched; the next branch is the
                    // mirror case.
                    if (outX[pos] == 1)
                    {
                        t3.AddRange(Outliers(subRight.ToArray(), x3.ToArray(), test,
                            new double[] { x[(length - 1)], x[1], t[(length - 1)], t[1] }));
                        newpoints.Add(t[outX[pos]]);
                        newpoints.AddRange(t3);
                    }
                    else if (outX[pos] == length - 2)
                    {
                        t2.AddRange(Outliers(subLeft.ToArray(), x2.ToArray(), test,
                            new double[] { x[(length - 2)], x[0], t[(length - 2)], t[0] }));
                        newpoints.AddRange(t2);
                        newpoints.Add(t[outX[pos]]);
                    }
                    else
                    {
                        t2.AddRange(Outliers(subLeft.ToArray(), x2.ToArray(), test,
                             new double[] { x[outX[pos]], x[0], t[outX[pos]], t[0] }));
                        t3.AddRange(Outliers(subRight.ToArray(), x3.ToArray(), test,
                            new double[] { x[(length - 1)], x[outX[pos]], t[(length - 1)], t[outX[pos]] }));
                        newpoints.AddRange(t2);
                        newpoints.Add(t[outX[pos]]);
                        newpoints.AddRange(t3);
                    }
                }
            }

            return newpoints;

        }

        /// <summary>
        /// Scales in place so the largest value becomes 100, rounded to 5 decimals; e.g. [0.8, 1.0]
        /// becomes [80, 100].
        /// </summary>
        private double[] NormaliseTo100(double[] x)
        {
            double maxValue = x.Max();
            for (int iter = 0; iter <= (x.Length - 1); iter++)
                x[iter] = Math.Round((x[iter] / maxValue * 100), 5);

            return x;
        }
    }
}
