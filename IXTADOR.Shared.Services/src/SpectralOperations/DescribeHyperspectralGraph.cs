/*
 * Turns a spectrum, given as parallel wavelength and reflectance arrays, into geometric feature
 * vectors for its lowest local minima, then flattens those vectors into numbered key/value pairs
 * and a CSV row. CalculateFeatureVectors can first swap the reflectance for a hull result, then
 * hands both arrays to LocateViableTurningPoints. That method finds where the slope changes sign,
 * appends two end points, filters by z-scored reflectance differences and a distance threshold,
 * and merges neighbouring points of the same kind. The caller ranks the chosen minima by
 * reflectance and measures slopes and distances to neighbouring points and ranks.
 * ReturnFeatureVectorsInAWSMLFormat and then AmazonMLFeatureVectorInCSVFormat are meant to be
 * called on that result in this order; the class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    /// <summary>
    /// The class has no fields, so one instance can serve any number of spectra; every method works
    /// only on its arguments and its own local lists.
    /// </summary>
    public class DescribeHyperspectralGraph
    {
        #region Structs

        public struct FeatureVectors
        {
            /// <summary>
            /// 1 for the lowest reflectance among the selected minima, then rising by one per
            /// vector, so the ranks from one call run 1..N with no gaps.
            /// </summary>
            public int rank;
            public double Wavelength;
            public double ReflectanceValue;
            /// <summary>
            /// Every slope in this struct is the wavelength difference divided by the reflectance
            /// difference, taken as this point minus the other point; every distance is Euclidean
            /// in raw (wavelength, reflectance) units.
            /// </summary>
            public double SlopeToPreviousTP;
            public double SlopeToNextTP;
            public double DistanceToPreviousTP;
            public double DistanceToNextTP;
            /// <summary>
            /// Depth fields refer to the nearest turning point on that side whose
            /// IsTurningPointDown is true, which may lie farther away than the nearest turning
            /// point of any kind.
            /// </summary>
            public double SlopeToPreviousDepth;
            public double SlopeToNextDepth;
            public double DistanceToPreviousDepth;
            public double DistanceToNextDepth;

            /// <summary>
            /// Rank fields refer to the vectors ranked one lower and one higher, wherever their
            /// wavelengths lie.
            /// </summary>
            public double SlopeToPreviousRank;
            public double SlopeToNextRank;
            public double DistanceToPreviousRank;
            public double DistanceToNextRank;
            /// <summary>
            /// Previous distance minus next distance, so a positive value means the point sits
            /// closer to its next turning point.
            /// </summary>
            public double SymmetryToClosestTPs;
        }

        /// <summary>
        /// Generic wavelength/value pair; ReflectanceValue holds a slope, a difference or a
        /// distance, depending on which step fills it.
        /// </summary>
        struct InterimData
        {
            public double Wavelength;
            public double ReflectanceValue;
        }

        public struct TurningPoints
        {
            public double Wavelength;
            public double ReflectanceValue;
            /// <summary>
            /// True when reflectance falls into the point and rises after it, i.e. a local minimum;
            /// only points with true become feature vectors.
            /// </summary>
            public bool IsTurningPointDown;
        }

        #endregion Structs

        /// <summary>
        /// Sample standard deviation (divides by n - 1). Empty input returns 0, and a single value
        /// gives 0/0, i.e. NaN.
        /// </summary>
        private double CalculateStdDev(IEnumerable<double> values)
        {
            double ret = 0;
            if (values.Count() > 0)
            {
                double avg = values.Average();
                // Example: {1, 3} has mean 2, squared deviations 1 + 1 = 2, 2 / (2 - 1) = 2, and
                // sqrt(2) ≈ 1.414.
                ret = Math.Sqrt((values.Sum(d => Math.Pow(d - avg, 2)) / (values.Count() - 1)));
            }
            return ret;
        }

        /// <summary>
        /// Returns significant turning points in input order, with neighbouring points of the same
        /// kind merged so that the IsTurningPointDown flags alternate. It returns an empty list
        /// when the reflectance never changes direction. It throws on null, empty or mismatched
        /// arrays.
        /// </summary>
        private List<TurningPoints> LocateViableTurningPoints(double[] Wavelength, double[] ReflectanceValues)
        {
            //Input Error Checks
            if (Wavelength == null || ReflectanceValues == null)
            {
                throw new Exception("Input Variables cannot be Null");
            }

            if (Wavelength.Length == 0 || ReflectanceValues.Length == 0)
            {
                throw new Exception("Input Variables cannot be zero length");
            }

            // The caller makes the same check, but repeating it here also covers a reflectance
            // array that the hull step replaced.
            if (Wavelength.Length != ReflectanceValues.Length)
            {
                throw new Exception("Input Variables must be the same length");
            }

            //STEP 1. Turning Points
            //Slope has 1 less element than wavelength, we need to create an object to keep wavelength with its slope constant (giving 0 to the difference in wavelength)
            List<InterimData> SpectralTurningPointsSlope = new List<InterimData>();
            // One slope per adjacent pair, stored at the later sample's wavelength, so n samples
            // give n - 1 slopes.
            for (int i = 1; i < Wavelength.Length; i++)
            {
                InterimData TempSpec = new InterimData();
                TempSpec.Wavelength = Wavelength[i];
                // Wavelength change over reflectance change; with rising wavelengths its sign
                // follows the reflectance change. Example: wavelengths 400, 410, 420 and
                // reflectance 5, 3, 4 give -5 at 410 and 10 at 420.
                TempSpec.ReflectanceValue = (Wavelength[i] - Wavelength[i - 1]) / (ReflectanceValues[i] - ReflectanceValues[i - 1]);
                SpectralTurningPointsSlope.Add(TempSpec);
            }

            //Extract Slopes Where Slope Crosses 0
            List<TurningPoints> SpectralTurningPoints = new List<TurningPoints>();
            for (int i = 0; i < SpectralTurningPointsSlope.Count - 1; i++)
            {
                // A turning point is a sign change between two consecutive slopes, so at least
                // three samples are needed to find any. In the example above, -5 followed by 10
                // marks 410.
                if ((SpectralTurningPointsSlope[i].ReflectanceValue > 0
                    && SpectralTurningPointsSlope[i + 1].ReflectanceValue <= 0)
                    || (SpectralTurningPointsSlope[i].ReflectanceValue < 0
                    && SpectralTurningPointsSlope[i + 1].ReflectanceValue > 0)
                    )
                {
                    TurningPoints TempSpecVal = new TurningPoints();
                    TempSpecVal.Wavelength = SpectralTurningPointsSlope[i].Wavelength;
                    // Slope i runs from sample i to i + 1, so the point kept is the middle sample
                    // i + 1; its wavelength is the one stored with slope i.
                    TempSpecVal.ReflectanceValue = ReflectanceValues[i + 1];
                    // True only when the incoming slope is negative, i.e. reflectance fell into
                    // this point and rises after it; in the example, 410 with reflectance 3 gets
                    // true.
                    TempSpecVal.IsTurningPointDown = !(SpectralTurningPointsSlope[i].ReflectanceValue >= 0); //If the turningpoint is down ring(peak) this means the existing slope will be positive so return true.If the turningpoint is a up ring(valley) this means the existing slope will be negative so return false
                    SpectralTurningPoints.Add(TempSpecVal);
                }
            }

            // A spectrum without a sign change has no turning point to keep.
            if (SpectralTurningPoints.Count == 0)
                return SpectralTurningPoints;

            //Need to add the end points & they need to be constant through the calculation
            TurningPoints LastSpecVal = new TurningPoints();
            LastSpecVal.Wavelength = Wavelength[Wavelength.Length - 1];
            LastSpecVal.ReflectanceValue = ReflectanceValues[ReflectanceValues.Length - 1];
            // The last real sample is appended as a point of its own, flagged true when the last
            // detected turning point is at least as high as it.
            LastSpecVal.IsTurningPointDown = SpectralTurningPoints[SpectralTurningPoints.Count - 1].ReflectanceValue >= LastSpecVal.ReflectanceValue;  //If the reflectance of the point before the last is larger than the last reflectance it is a down ring(peak). Default for last point before the last is true
            SpectralTurningPoints.Add(LastSpecVal);

            //To make it more dificult for the start and end point to be a turning point! So make their Reflectance values much much larger (in the region of 100)! And make the last one true
            LastSpecVal.Wavelength = Wavelength[Wavelength.Length - 1] + 50;
            LastSpecVal.ReflectanceValue = ReflectanceValues[ReflectanceValues.Length - 1] + 100;
            LastSpecVal.IsTurningPointDown = false;
            SpectralTurningPoints.Add(LastSpecVal);

            //STEP 2. Get rid of insignificant Turning Points
            //To calculate the specturm depth first work out the differences between all turning points which a + and - difference

            List<InterimData> AllDiff = new List<InterimData>();
            List<double> Diff = new List<double>();
            // One difference per point except the synthetic one, which gives count - 1 entries and
            // at least two, since at least one real point plus two appended ones exist. The real
            // end point's difference is r - (r + 100), i.e. -100 up to rounding.
            for (int i = 0; i < SpectralTurningPoints.Count - 1; i++)
            {
                InterimData TempSpec = new InterimData();
                TempSpec.Wavelength = SpectralTurningPoints[i].Wavelength;
                TempSpec.ReflectanceValue = SpectralTurningPoints[i].ReflectanceValue - SpectralTurningPoints[i + 1].ReflectanceValue;
                AllDiff.Add(TempSpec);
                Diff.Add(TempSpec.ReflectanceValue);
            }

            //Normalise the difference by Z-Score
            double StdDev = CalculateStdDev(Diff);
            double avg = Diff.Average();

            for (int i = 0; i < Diff.Count; i++)
            {
                // Z-score times 20. Example: diffs {2, -2} have mean 0 and standard deviation ≈
                // 2.828, giving ±14.14. When all diffs are equal the standard deviation is 0, each
                // result is 0/0 = NaN, and no entry passes the next test.
                Diff[i] = (Diff[i] - avg) / StdDev * 20; //Randomly Choiche 20 to make the number a bit bigger!
            }

            SpectralTurningPointsSlope.Clear();

            //Get rid off all the insignificant diffs i.e. Turning Points (Sometimes we select two turing points extremely close to each other where the Diff is very big in one direction e.g. From -222 to 222)
            List<InterimData> AllSigDiff = new List<InterimData>();

            for (int i = 0; i <= Diff.Count - 1; i++)
            {
                // On the ×20 scale, 0.3 means a distance of 0.015 standard deviations from the
                // mean difference.
                if (Math.Abs(Diff[i]) >= 0.3)
                {
                    InterimData TempSpec = new InterimData();
                    TempSpec.Wavelength = AllDiff[i].Wavelength;
                    // The raw difference is kept, not its z-score, so the distances below use
                    // unscaled reflectance differences.
                    TempSpec.ReflectanceValue = AllDiff[i].ReflectanceValue;
                    AllSigDiff.Add(TempSpec);
                }
            }

            AllDiff.Clear();
            Diff.Clear();

            //STEP 3. Calculate the ND now for the sig differences

            List<InterimData> AllND = new List<InterimData>();
            // Each significant entry is paired with its successor, so the last one has no distance
            // and is never looked at in step 4.
            for (int i = 0; i < AllSigDiff.Count - 1; i++)
            {
                InterimData TempSpec = new InterimData();
                TempSpec.Wavelength = AllSigDiff[i].Wavelength;
                // Euclidean distance in the (wavelength, difference) plane. Example: (410, -0.2)
                // and (450, 0.1) give sqrt(1600 + 0.09) ≈ 40.001, so large wavelength gaps
                // dominate small reflectance differences.
                TempSpec.ReflectanceValue = Math.Pow((Math.Pow(AllSigDiff[i].Wavelength - AllSigDiff[i + 1].Wavelength, 2)) + (Math.Pow(AllSigDiff[i].ReflectanceValue - AllSigDiff[i + 1].ReflectanceValue, 2)), 0.5);
                AllND.Add(TempSpec);
            }

            double StdDevND = CalculateStdDev(AllND.ToArray().Select(x => x.ReflectanceValue));
            // The threshold is the mean distance divided by π; distances {30, 60} give 45 / π ≈
            // 14.3, and both pass. With fewer than two significant entries the list is empty and
            // Average throws InvalidOperationException.
            double AverageND = AllND.Select(x => x.ReflectanceValue).Average() / Math.PI;

            //We dont want to select any significant turning points for HS_2153 as we are taken 2150 away but is the same variable ie with 2150 = minwave
            if (Wavelength.Min() > 6500)
            {
                // A threshold of 0 lets every distance through, since distances are never
                // negative.
                AverageND = 0;
            }

            //STEP 4. Select TPs between HS_2153-WaveLength (Highest) based on Significancy
            List<TurningPoints> FinalND = new List<TurningPoints>();
            // AllND[i] and AllSigDiff[i] describe the same point, so the index links each distance
            // back to its wavelength.
            for (int i = 0; i < AllND.Count; i++)
            {
                if (AllND[i].ReflectanceValue >= AverageND)  //Third roudn Significancy Check
                {
                    TurningPoints TempSpecVal = new TurningPoints();
                    TempSpecVal.Wavelength = AllSigDiff[i].Wavelength;
                    // The wavelength came from SpectralTurningPoints, so a match exists; with
                    // duplicate wavelengths FirstOrDefault takes the earliest.
                    var TP = SpectralTurningPoints.Where(s => s.Wavelength == TempSpecVal.Wavelength);

                    // For the first point this is set to the opposite of its own flag, which
                    // forces the append branch, so FinalND.Last() below is never called on an
                    // empty list.
                    bool WaveRefIsTrue = FinalND.Count > 0 ? FinalND.Last().IsTurningPointDown : !TP.FirstOrDefault().IsTurningPointDown;

                    // A point of the same kind as the last kept one replaces it or is dropped,
                    // never appended; a point of the opposite kind is appended. This keeps the
                    // flags in FinalND alternating.
                    if (TP.FirstOrDefault().IsTurningPointDown == WaveRefIsTrue)
                    {
                        if (WaveRefIsTrue == false) //IF we are looking for downwards then we need to take the lower reflectance
                        {
                            // Between two consecutive points flagged false, the higher reflectance
                            // wins; a tie also replaces, moving the kept point to the later
                            // wavelength.
                            if (TP.FirstOrDefault().ReflectanceValue >= FinalND.Last().ReflectanceValue)
                            {
                                FinalND.Remove(FinalND.Last());
                                TempSpecVal.ReflectanceValue = TP.FirstOrDefault().ReflectanceValue;
                                TempSpecVal.IsTurningPointDown = TP.FirstOrDefault().IsTurningPointDown;
                                FinalND.Add(TempSpecVal);
                            }
                        }
                        else
                        {
                            // Between two consecutive minima, the lower reflectance wins. Example:
                            // last kept (500, 0.4) and new (520, 0.3) become (520, 0.3); a new 0.5
                            // would be dropped.
                            if (TP.FirstOrDefault().ReflectanceValue <= FinalND.Last().ReflectanceValue)
                            {
                                FinalND.Remove(FinalND.Last());
                                TempSpecVal.ReflectanceValue = TP.FirstOrDefault().ReflectanceValue;
                                TempSpecVal.IsTurningPointDown = TP.FirstOrDefault().IsTurningPointDown;
                                FinalND.Add(TempSpecVal);
                            }
                        }
                    }
                    else
                    {
                        // An opposite-kind point starts a new entry, keeping its own wavelength,
                        // reflectance and flag.
                        TempSpecVal.ReflectanceValue = TP.FirstOrDefault().ReflectanceValue;
                        TempSpecVal.IsTurningPointDown = TP.FirstOrDefault().IsTurningPointDown;
                        FinalND.Add(TempSpecVal);
                    }
                }
            }

            AllSigDiff.Clear();
            SpectralTurningPoints.Clear();

            return FinalND;
        }

        //This function find the turning points then calculates full ranging feature vectors for each TP for AWS ML Models
        //Assumptions: HS_2153 was set to 0 then scaled to 2150; HS_2153 has been removed!
        public List<FeatureVectors> CalculateFeatureVectors(double[] Wavelength, double[] ReflectanceValues, bool MustHull, string SensorID, int TopXValues)
        {
            //Input Error Checks
            if (Wavelength == null || ReflectanceValues == null)
            {
                throw new Exception("Input Variables cannot be Null");
            }

            if (Wavelength.Length == 0 || ReflectanceValues.Length == 0)
            {
                throw new Exception("Input Variables cannot be zero length");
            }

            if (Wavelength.Length != ReflectanceValues.Length)
            {
                throw new Exception("Input Variables must be the same length");
            }

            // Only the reflectance is replaced by the hull result; wavelengths stay as given, so
            // the hull output has to keep the same length or the next call throws.
            if(MustHull)
            {
                HyperspectralData spectrum = new HyperspectralData(ReflectanceValues, Wavelength);
                ConvexHull GSConvexHull = new ConvexHull();

                ReflectanceValues = GSConvexHull.ComputeHull(spectrum, SensorID).Reflectance.ToArray();
            }

            // Turning points are found on the possibly hulled reflectance.
            List<TurningPoints> FinalND = LocateViableTurningPoints(Wavelength, ReflectanceValues);           
            List<FeatureVectors> Output = new List<FeatureVectors>();

            //STEP 5. Select Top Values and add them to output in wavelength ascending order (remove table 1 var variables)
            int Counter = 0;
            // Only minima count, lowest reflectance first, so rank 1 is the deepest point; ties
            // keep the order of FinalND because OrderBy is stable.
            foreach(TurningPoints val in FinalND.Where(y=>y.IsTurningPointDown == true).OrderBy(x => x.ReflectanceValue))
            {

                Counter += 1;
                FeatureVectors FV = new FeatureVectors();
                FV.rank = Counter;
                FV.Wavelength = val.Wavelength;
                FV.ReflectanceValue = val.ReflectanceValue;
                Output.Add(FV);

                // The loop stops after TopXValues vectors; a value of 0 or less never equals
                // Counter, so all minima are taken.
                if (Counter == TopXValues)
                    break;
            }

            // Output is reordered by wavelength, but each vector keeps the rank it got by
            // reflectance.
            Output = Output.OrderBy(x => x.Wavelength).ToList();

            //STEP 6. Do CSVs of Vectors
            List<FeatureVectors> TempOutput = new List<FeatureVectors>();


            for (int i = 0; i < Output.Count(); i++)
            {
                FeatureVectors NewVect = new FeatureVectors();
                NewVect.rank = Output[i].rank;
                NewVect.Wavelength = Output[i].Wavelength;
                NewVect.ReflectanceValue = Output[i].ReflectanceValue;

                // Neighbours are searched among all kept turning points, not only the selected
                // minima; Before is nearest-first thanks to the descending order.
                List<TurningPoints> All_WTPsBefore = FinalND.Where(x => x.Wavelength < NewVect.Wavelength).OrderByDescending(y => y.Wavelength).ToList();
                List<TurningPoints> All_WTPsAfter = FinalND.Where(x => x.Wavelength > NewVect.Wavelength).OrderBy(y => y.Wavelength).ToList();

                // Because ranks have no gaps, the first entry of each list is exactly rank - 1 or
                // rank + 1.
                List<FeatureVectors> AllRanksBefore = Output.Where(x => x.rank < NewVect.rank).OrderByDescending(y => y.rank).ToList();
                List<FeatureVectors> AllRanksAfter = Output.Where(x => x.rank > NewVect.rank).OrderBy(y => y.rank).ToList();

                if (All_WTPsBefore.Count != 0)
                {
                    var WTPB = All_WTPsBefore.FirstOrDefault();
                    // Example: this point (2200, 0.3) against a previous one (2150, 0.5) gives
                    // slope 50 / -0.2 = -250 and distance sqrt(2500 + 0.04) ≈ 50.0004.
                    NewVect.SlopeToPreviousTP = (NewVect.Wavelength - WTPB.Wavelength) / (NewVect.ReflectanceValue - WTPB.ReflectanceValue);
                    NewVect.DistanceToPreviousTP = Math.Pow((Math.Pow(NewVect.Wavelength - WTPB.Wavelength, 2)) + (Math.Pow(NewVect.ReflectanceValue - WTPB.ReflectanceValue, 2)), 0.5);
                    NewVect.SlopeToPreviousDepth = 0;
                    NewVect.DistanceToPreviousDepth = 0;

                    // The list is narrowed to minima only, so the depth fields can point past the
                    // nearest turning point; with no earlier minimum they stay 0.
                    All_WTPsBefore = All_WTPsBefore.Where(x => x.IsTurningPointDown == true).OrderByDescending(y => y.Wavelength).ToList();
                    if (All_WTPsBefore.Count() != 0)
                    {
                        var WPD = All_WTPsBefore.FirstOrDefault();
                        NewVect.SlopeToPreviousDepth = (NewVect.Wavelength - WPD.Wavelength) / (NewVect.ReflectanceValue - WPD.ReflectanceValue);
                        NewVect.DistanceToPreviousDepth = Math.Pow((Math.Pow(NewVect.Wavelength - WPD.Wavelength, 2)) + (Math.Pow(NewVect.ReflectanceValue - WPD.ReflectanceValue, 2)), 0.5);
                    }
                }


                if (All_WTPsAfter.Count != 0)
                {
                    var WTPA = All_WTPsAfter.FirstOrDefault();
                    NewVect.SlopeToNextTP = (NewVect.Wavelength - WTPA.Wavelength) / (NewVect.ReflectanceValue - WTPA.ReflectanceValue);
                    NewVect.DistanceToNextTP = Math.Pow((Math.Pow(NewVect.Wavelength - WTPA.Wavelength, 2)) + (Math.Pow(NewVect.ReflectanceValue - WTPA.ReflectanceValue, 2)), 0.5);
                    NewVect.SlopeToNextDepth = 0;
                    NewVect.DistanceToNextDepth = 0;
                    All_WTPsAfter = All_WTPsAfter.Where(x => x.IsTurningPointDown == true).OrderBy(y => y.Wavelength).ToList();
                    if (All_WTPsAfter.Count != 0)
                    {
                        var WPDA = All_WTPsAfter.FirstOrDefault();
                        NewVect.SlopeToNextDepth = (NewVect.Wavelength - WPDA.Wavelength) / (NewVect.ReflectanceValue - WPDA.ReflectanceValue);
                        NewVect.DistanceToNextDepth = Math.Pow((Math.Pow(NewVect.Wavelength - WPDA.Wavelength, 2)) + (Math.Pow(NewVect.ReflectanceValue - WPDA.ReflectanceValue, 2)), 0.5);
                    }
                }

                //Symmetry To Closest TPs only works if a TP is in both Sides
                NewVect.SymmetryToClosestTPs = NewVect.DistanceToPreviousTP - NewVect.DistanceToNextTP;

                //Rank -1 and +1 values
                if (NewVect.rank != 1)
                {
                    // Rank 1 has no lower rank and the top rank has no higher one, so each missing
                    // side is set to 0 instead of being computed.
                    if (NewVect.rank != Output.Count())
                    {

                        var RB = AllRanksBefore.FirstOrDefault();
                        var RA = AllRanksAfter.FirstOrDefault();
                        NewVect.SlopeToPreviousRank = (NewVect.Wavelength - RB.Wavelength) / (NewVect.ReflectanceValue - RB.ReflectanceValue);
                        NewVect.DistanceToPreviousRank = Math.Pow((Math.Pow(NewVect.Wavelength - RB.Wavelength, 2)) + (Math.Pow(NewVect.ReflectanceValue - RB.ReflectanceValue, 2)), 0.5);
                        NewVect.SlopeToNextRank = (NewVect.Wavelength - RA.Wavelength) / (NewVect.ReflectanceValue - RA.ReflectanceValue);
                        NewVect.DistanceToNextRank = Math.Pow((Math.Pow(NewVect.Wavelength - RA.Wavelength, 2)) + (Math.Pow(NewVect.ReflectanceValue - RA.ReflectanceValue, 2)), 0.5);
                    }
                    else
                    {
                        var RB = AllRanksBefore.FirstOrDefault();
                        NewVect.SlopeToPreviousRank = (NewVect.Wavelength - RB.Wavelength) / (NewVect.ReflectanceValue - RB.ReflectanceValue);
                        NewVect.DistanceToPreviousRank = Math.Pow((Math.Pow(NewVect.Wavelength - RB.Wavelength, 2)) + (Math.Pow(NewVect.ReflectanceValue - RB.ReflectanceValue, 2)), 0.5);
                        NewVect.SlopeToNextRank = 0;
                        NewVect.DistanceToNextRank = 0;
                    }
                }
                else
                {
                    var RA = AllRanksAfter.FirstOrDefault();
                    NewVect.SlopeToPreviousRank = 0;
                    NewVect.DistanceToPreviousRank = 0;
                    NewVect.SlopeToNextRank = (NewVect.Wavelength - RA.Wavelength) / (NewVect.ReflectanceValue - RA.ReflectanceValue);
                    NewVect.DistanceToNextRank = Math.Pow((Math.Pow(NewVect.Wavelength - RA.Wavelength, 2)) + (Math.Pow(NewVect.ReflectanceValue - RA.ReflectanceValue, 2)), 0.5);
                }

                //Fix NaN and inf errors
                NewVect.SlopeToPreviousTP = double.IsNaN(NewVect.SlopeToPreviousTP) || double.IsInfinity(NewVect.SlopeToPreviousTP) ? 0 : NewVect.SlopeToPreviousTP;
                NewVect.SlopeToNextTP = double.IsNaN(NewVect.SlopeToNextTP) || double.IsInfinity(NewVect.SlopeToNextTP) ? 0 : NewVect.SlopeToNextTP;
                NewVect.DistanceToPreviousTP = double.IsNaN(NewVect.DistanceToPreviousTP) || double.IsInfinity(NewVect.DistanceToPreviousTP) ? 0 : NewVect.DistanceToPreviousTP;
                NewVect.DistanceToNextTP = double.IsNaN(NewVect.DistanceToNextTP) || double.IsInfinity(NewVect.DistanceToNextTP) ? 0 : NewVect.DistanceToNextTP;
                NewVect.SlopeToPreviousDepth = double.IsNaN(NewVect.SlopeToPreviousDepth) || double.IsInfinity(NewVect.SlopeToPreviousDepth) ? 0 : NewVect.SlopeToPreviousDepth;
                NewVect.SlopeToNextDepth = double.IsNaN(NewVect.SlopeToNextDepth) || double.IsInfinity(NewVect.SlopeToNextDepth) ? 0 : NewVect.SlopeToNextDepth;
                NewVect.DistanceToPreviousDepth = double.IsNaN(NewVect.DistanceToPreviousDepth) || double.IsInfinity(NewVect.DistanceToPreviousDepth) ? 0 : NewVect.DistanceToPreviousDepth;
                NewVect.DistanceToNextDepth = double.IsNaN(NewVect.DistanceToNextDepth) || double.IsInfinity(NewVect.DistanceToNextDepth) ? 0 : NewVect.DistanceToNextDepth;
                NewVect.SlopeToPreviousRank = double.IsNaN(NewVect.SlopeToPreviousRank) || double.IsInfinity(NewVect.SlopeToPreviousRank) ? 0 : NewVect.SlopeToPreviousRank;
                NewVect.SlopeToNextRank = double.IsNaN(NewVect.SlopeToNextRank) || double.IsInfinity(NewVect.SlopeToNextRank) ? 0 : NewVect.SlopeToNextRank;
                NewVect.DistanceToPreviousRank = double.IsNaN(NewVect.DistanceToPreviousRank) || double.IsInfinity(NewVect.DistanceToPreviousRank) ? 0 : NewVect.DistanceToPreviousRank;
                NewVect.DistanceToNextRank = double.IsNaN(NewVect.DistanceToNextRank) || double.IsInfinity(NewVect.DistanceToNextRank) ? 0 : NewVect.DistanceToNextRank;
                NewVect.SymmetryToClosestTPs = double.IsNaN(NewVect.SymmetryToClosestTPs) || double.IsInfinity(NewVect.SymmetryToClosestTPs) ? 0 : NewVect.SymmetryToClosestTPs;

                NewVect.SlopeToPreviousTP = NewVect.SlopeToPreviousTP.ToString() == "-Infinity" ? 0 : NewVect.SlopeToPreviousTP;
                NewVect.SlopeToNextTP = NewVect.SlopeToNextTP.ToString() == "-Infinity" ? 0 : NewVect.SlopeToNextTP;
                NewVect.DistanceToPreviousTP = NewVect.DistanceToPreviousTP.ToString() == "-Infinity" ? 0 : NewVect.DistanceToPreviousTP;
                NewVect.DistanceToNextTP = NewVect.DistanceToNextTP.ToString() == "-Infinity" ? 0 : NewVect.DistanceToNextTP;
                NewVect.SlopeToPreviousDepth = NewVect.SlopeToPreviousDepth.ToString() == "-Infinity" ? 0 : NewVect.SlopeToPreviousDepth;
                NewVect.SlopeToNextDepth = NewVect.SlopeToNextDepth.ToString() == "-Infinity" ? 0 : NewVect.SlopeToNextDepth;
                NewVect.DistanceToPreviousDepth = NewVect.DistanceToPreviousDepth.ToString() == "-Infinity" ? 0 : NewVect.DistanceToPreviousDepth;
                NewVect.DistanceToNextDepth = NewVect.DistanceToNextDepth.ToString() == "-Infinity" ? 0 : NewVect.DistanceToNextDepth;
                NewVect.SlopeToPreviousRank = NewVect.SlopeToPreviousRank.ToString() == "-Infinity" ? 0 : NewVect.SlopeToPreviousRank;
                NewVect.SlopeToNextRank = NewVect.SlopeToNextRank.ToString() == "-Infinity" ? 0 : NewVect.SlopeToNextRank;
                NewVect.DistanceToPreviousRank = NewVect.DistanceToPreviousRank.ToString() == "-Infinity" ? 0 : NewVect.DistanceToPreviousRank;
                NewVect.DistanceToNextRank = NewVect.DistanceToNextRank.ToString() == "-Infinity" ? 0 : NewVect.DistanceToNextRank;
                NewVect.SymmetryToClosestTPs = NewVect.SymmetryToClosestTPs.ToString() == "-Infinity" ? 0 : NewVect.SymmetryToClosestTPs;

                NewVect.SlopeToPreviousTP = NewVect.SlopeToPreviousTP.ToString() == "Infinity" ? 0 : NewVect.SlopeToPreviousTP;
                NewVect.SlopeToNextTP = NewVect.SlopeToNextTP.ToString() == "Infinity" ? 0 : NewVect.SlopeToNextTP;
                NewVect.DistanceToPreviousTP = NewVect.DistanceToPreviousTP.ToString() == "Infinity" ? 0 : NewVect.DistanceToPreviousTP;
                NewVect.DistanceToNextTP = NewVect.DistanceToNextTP.ToString() == "Infinity" ? 0 : NewVect.DistanceToNextTP;
                NewVect.SlopeToPreviousDepth = NewVect.SlopeToPreviousDepth.ToString() == "Infinity" ? 0 : NewVect.SlopeToPreviousDepth;
                NewVect.SlopeToNextDepth = NewVect.SlopeToNextDepth.ToString() == "Infinity" ? 0 : NewVect.SlopeToNextDepth;
                NewVect.DistanceToPreviousDepth = NewVect.DistanceToPreviousDepth.ToString() == "Infinity" ? 0 : NewVect.DistanceToPreviousDepth;
                NewVect.DistanceToNextDepth = NewVect.DistanceToNextDepth.ToString() == "Infinity" ? 0 : NewVect.DistanceToNextDepth;
                NewVect.SlopeToPreviousRank = NewVect.SlopeToPreviousRank.ToString() == "Infinity" ? 0 : NewVect.SlopeToPreviousRank;
                NewVect.SlopeToNextRank = NewVect.SlopeToNextRank.ToString() == "Infinity" ? 0 : NewVect.SlopeToNextRank;
                NewVect.DistanceToPreviousRank = NewVect.DistanceToPreviousRank.ToString() == "Infinity" ? 0 : NewVect.DistanceToPreviousRank;
                NewVect.DistanceToNextRank = NewVect.DistanceToNextRank.ToString() == "Infinity" ? 0 : NewVect.DistanceToNextRank;
                NewVect.SymmetryToClosestTPs = NewVect.SymmetryToClosestTPs.ToString() == "Infinity" ? 0 : NewVect.SymmetryToClosestTPs;

                TempOutput.Add(NewVect);
            }

            return TempOutput;
        }

        /// <summary>
        /// Flattens the vectors into 15 keys per vector, each with a suffix giving its 1-based
        /// position in the list. The position follows list order, which is wavelength order for
        /// CalculateFeatureVectors output, not rank, and rank itself is not written.
        /// </summary>
        public Dictionary<string, string> ReturnFeatureVectorsInAWSMLFormat(List<FeatureVectors> FeatureVectors)
        {
            Dictionary<string, string> hm = new Dictionary<string, string>();

            //Format Cells into AWSML Readable Format
            for (int i = 0; i < FeatureVectors.Count; i++)
            {
                // Keys stay unique because each index appears once, so Add never meets a
                // duplicate; values use ToString with the current culture.
                hm.Add("Wavelength_" + (i + 1).ToString(), FeatureVectors[i].Wavelength.ToString());
                hm.Add("ReflectanceValue_" + (i + 1).ToString(), FeatureVectors[i].ReflectanceValue.ToString());
                hm.Add("SlopeToPreviousTP_" + (i + 1).ToString(), FeatureVectors[i].SlopeToPreviousTP.ToString());
                hm.Add("SlopeToNextTP_" + (i + 1).ToString(), FeatureVectors[i].SlopeToNextTP.ToString());
                hm.Add("DistanceToPreviousTP_" + (i + 1).ToString(), FeatureVectors[i].DistanceToPreviousTP.ToString());
                hm.Add("DistanceToNextTP_" + (i + 1).ToString(), FeatureVectors[i].DistanceToNextTP.ToString());
                hm.Add("SlopeToPreviousDepth_" + (i + 1).ToString(), FeatureVectors[i].SlopeToPreviousDepth.ToString());
                hm.Add("SlopeToNextDepth_" + (i + 1).ToString(), FeatureVectors[i].SlopeToNextDepth.ToString());
                hm.Add("DistanceToPreviousDepth_" + (i + 1).ToString(), FeatureVectors[i].DistanceToPreviousDepth.ToString());
                hm.Add("DistanceToNextDepth_" + (i + 1).ToString(), FeatureVectors[i].DistanceToNextDepth.ToString());
                hm.Add("SlopeToPreviousRank_" + (i + 1).ToString(), FeatureVectors[i].SlopeToPreviousRank.ToString());
                hm.Add("SlopeToNextRank_" + (i + 1).ToString(), FeatureVectors[i].SlopeToNextRank.ToString());
                hm.Add("DistanceToPreviousRank_" + (i + 1).ToString(), FeatureVectors[i].DistanceToPreviousRank.ToString());
                hm.Add("DistanceToNextRank_" + (i + 1).ToString(), FeatureVectors[i].DistanceToNextRank.ToString());
                hm.Add("SymmetryToClosestTPs_" + (i + 1).ToString(), FeatureVectors[i].SymmetryToClosestTPs.ToString());
            }

            return hm;
        }
        /// <summary>
        /// Builds a CSV text with the mineral name as first column, followed by the dictionary
        /// entries. The header and the value row come from two passes over the same dictionary, so
        /// their columns line up as long as it is not changed between calls.
        /// </summary>
        public string AmazonMLFeatureVectorInCSVFormat(string MineralName, Dictionary<string, string> AWSMLFeatureVectorFormat, bool IncludeHeader)
        {
            string ret = "";

            if (IncludeHeader)
            {
                ret = "MineralName,";
                foreach (string s in AWSMLFeatureVectorFormat.Select(x => x.Key).ToArray())
                {
                    ret = ret + (s + ",");
                }
                // Each name was written with a trailing comma; this drops the last one. An empty
                // dictionary gives just "MineralName".
                ret = ret.Substring(0, ret.Length - 1);
                ret += Environment.NewLine;
            }

            ret = ret + (MineralName + ",");
            foreach (string s in AWSMLFeatureVectorFormat.Select(x => x.Value).ToArray())
            {
                // Values containing a comma, such as a decimal written as "0,45" under some
                // cultures, are wrapped in double quotes so they stay one column. A null value is
                // written as an empty cell.
                ret = ret + ((s != null && s.Contains(",") ? "\"" + s + "\"" : s) + ",");
            }
            ret = ret.Substring(0, ret.Length - 1);
            ret += Environment.NewLine;

            return ret;
        }
    }
}
