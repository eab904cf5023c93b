/*
 * Turns a measured spectrum into key/value dictionaries for a prediction request, and reduces
 * prediction scores back to a result. ReturnPreparedModelDictionary scales reflectance to a
 * percentage of its peak, snaps each sample onto a fixed band table for the sensor, and emits
 * band/value string pairs. ReturnDescribedModelDictionary instead passes the spectrum to
 * DescribeHyperspectralGraph and returns its feature vectors in the same string dictionary shape.
 * InterpretPredictedResults keeps the scores that reach a threshold, or falls back to the single
 * highest non-negative score. The class has no fields, so the methods can be called in any order.
 */
using IXTADOR.Shared.Services.SpectralOperations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.AmazonMachineLearning
{
    public class AWSMachineLearning : IAWSMachineLearning
    {
        /// <summary>
        /// Builds a band-to-reflectance map for the request and throws when either array is null or
        /// their lengths differ. Each sample is matched on its own, so the wavelengths can come in
        /// any order. Only SensorID "2" has a band table, and "4" is treated as "2". For any other
        /// ID the table stays empty, every sample is skipped and an empty dictionary is returned.
        /// </summary>
        public Dictionary<string, string> ReturnPreparedModelDictionary(string SensorID, double[] Wavelength, double[] ReflectanceValues)
        {
            if (Wavelength == null || ReflectanceValues == null)
            {
                throw new Exception("Input values cannot be NULL within ReturnPreparedModelDictionary");
            }
            else
            {
                if (Wavelength.Length != ReflectanceValues.Length)
                {
                    throw new Exception("Invalid Wavelength and ReflectanceValue Length within ReturnPreparedModelDictionary");
                }
            }
            // An empty array makes Max throw. Scaling happens in place, so the caller's
            // ReflectanceValues array is left holding the percentages. Example: {2, 4, 8} becomes
            // {25, 50, 100}. A zero maximum makes the divisions produce NaN or infinity.
            double ReflectanceValuesMax = ReflectanceValues.Max();
            for (int LoopThroughReflectanceValues = 0; LoopThroughReflectanceValues <= ReflectanceValues.Length - 1; LoopThroughReflectanceValues++)
            {
                ReflectanceValues[LoopThroughReflectanceValues] = ReflectanceValues[LoopThroughReflectanceValues] / ReflectanceValuesMax * 100;
            }
            var SensorBandwidths = new Dictionary<double, double>();
            // Sensor "4" shares the table of sensor "2". The reassignment must come before the
            // check below, or "4" would get an empty table.
            if (SensorID == "4")
            {
                SensorID = "2";
            }
            // Band keys are compared against the input wavelengths, and each starts with value 0,
            // which later marks a band that no sample reached. The steps are uneven in places, for
            // example 1450.18 to 1462.71 and 1682.03 to 1700.84, so samples that fall in those
            // gaps can be dropped by the distance limit below.
            if (SensorID == "2")
            {
                SensorBandwidths.Add(1017.79, 0);
                SensorBandwidths.Add(1024.06, 0);
                SensorBandwidths.Add(1030.32, 0);
                SensorBandwidths.Add(1036.58, 0);
                SensorBandwidths.Add(1042.86, 0);
                SensorBandwidths.Add(1049.12, 0);
                SensorBandwidths.Add(1055.39, 0);
                SensorBandwidths.Add(1061.65, 0);
                SensorBandwidths.Add(1067.92, 0);
                SensorBandwidths.Add(1074.19, 0);
                SensorBandwidths.Add(1080.46, 0);
                SensorBandwidths.Add(1086.72, 0);
                SensorBandwidths.Add(1092.98, 0);
                SensorBandwidths.Add(1099.25, 0);
                SensorBandwidths.Add(1105.52, 0);
                SensorBandwidths.Add(1111.79, 0);
                SensorBandwidths.Add(1118.05, 0);
                SensorBandwidths.Add(1124.32, 0);
                SensorBandwidths.Add(1130.58, 0);
                SensorBandwidths.Add(1136.86, 0);
                SensorBandwidths.Add(1143.12, 0);
                SensorBandwidths.Add(1149.39, 0);
                SensorBandwidths.Add(1155.65, 0);
                SensorBandwidths.Add(1161.91, 0);
                SensorBandwidths.Add(1168.19, 0);
                SensorBandwidths.Add(1174.45, 0);
                SensorBandwidths.Add(1180.72, 0);
                SensorBandwidths.Add(1186.98, 0);
                SensorBandwidths.Add(1193.25, 0);
                SensorBandwidths.Add(1199.52, 0);
                SensorBandwidths.Add(1205.79, 0);
                SensorBandwidths.Add(1212.05, 0);
                SensorBandwidths.Add(1218.31, 0);
                SensorBandwidths.Add(1224.58, 0);
                SensorBandwidths.Add(1230.85, 0);
                SensorBandwidths.Add(1237.12, 0);
                SensorBandwidths.Add(1243.38, 0);
                SensorBandwidths.Add(1249.65, 0);
                SensorBandwidths.Add(1255.91, 0);
                SensorBandwidths.Add(1262.19, 0);
                SensorBandwidths.Add(1268.45, 0);
                SensorBandwidths.Add(1274.72, 0);
                SensorBandwidths.Add(1280.98, 0);
                SensorBandwidths.Add(1287.24, 0);
                SensorBandwidths.Add(1293.52, 0);
                SensorBandwidths.Add(1299.78, 0);
                SensorBandwidths.Add(1306.05, 0);
                SensorBandwidths.Add(1312.31, 0);
                SensorBandwidths.Add(1318.58, 0);
                SensorBandwidths.Add(1324.85, 0);
                SensorBandwidths.Add(1331.12, 0);
                SensorBandwidths.Add(1337.38, 0);
                SensorBandwidths.Add(1343.65, 0);
                SensorBandwidths.Add(1349.91, 0);
                SensorBandwidths.Add(1356.18, 0);
                SensorBandwidths.Add(1362.45, 0);
                SensorBandwidths.Add(1368.71, 0);
                SensorBandwidths.Add(1374.98, 0);
                SensorBandwidths.Add(1381.24, 0);
                SensorBandwidths.Add(1387.52, 0);
                SensorBandwidths.Add(1393.78, 0);
                SensorBandwidths.Add(1400.05, 0);
                SensorBandwidths.Add(1406.31, 0);
                SensorBandwidths.Add(1412.57, 0);
                SensorBandwidths.Add(1418.85, 0);
                SensorBandwidths.Add(1425.11, 0);
                SensorBandwidths.Add(1431.38, 0);
                SensorBandwidths.Add(1437.64, 0);
                SensorBandwidths.Add(1443.91, 0);
                SensorBandwidths.Add(1450.18, 0);
                SensorBandwidths.Add(1462.71, 0);
                SensorBandwidths.Add(1468.98, 0);
                SensorBandwidths.Add(1475.24, 0);
                SensorBandwidths.Add(1481.51, 0);
                SensorBandwidths.Add(1487.78, 0);
                SensorBandwidths.Add(1494.04, 0);
                SensorBandwidths.Add(1500.31, 0);
                SensorBandwidths.Add(1506.57, 0);
                SensorBandwidths.Add(1512.85, 0);
                SensorBandwidths.Add(1519.11, 0);
                SensorBandwidths.Add(1525.38, 0);
                SensorBandwidths.Add(1531.64, 0);
                SensorBandwidths.Add(1537.9, 0);
                SensorBandwidths.Add(1544.17, 0);
                SensorBandwidths.Add(1550.44, 0);
                SensorBandwidths.Add(1556.7, 0);
                SensorBandwidths.Add(1562.97, 0);
                SensorBandwidths.Add(1569.23, 0);
                SensorBandwidths.Add(1575.51, 0);
                SensorBandwidths.Add(1581.77, 0);
                SensorBandwidths.Add(1588.04, 0);
                SensorBandwidths.Add(1594.3, 0);
                SensorBandwidths.Add(1600.56, 0);
                SensorBandwidths.Add(1606.84, 0);
                SensorBandwidths.Add(1613.1, 0);
                SensorBandwidths.Add(1619.37, 0);
                SensorBandwidths.Add(1625.63, 0);
                SensorBandwidths.Add(1631.9, 0);
                SensorBandwidths.Add(1638.17, 0);
                SensorBandwidths.Add(1644.44, 0);
                SensorBandwidths.Add(1650.7, 0);
                SensorBandwidths.Add(1656.97, 0);
                SensorBandwidths.Add(1663.23, 0);
                SensorBandwidths.Add(1669.5, 0);
                SensorBandwidths.Add(1675.77, 0);
                SensorBandwidths.Add(1682.03, 0);
                SensorBandwidths.Add(1700.84, 0);
                SensorBandwidths.Add(1707.1, 0);
                SensorBandwidths.Add(1713.37, 0);
                SensorBandwidths.Add(1719.63, 0);
                SensorBandwidths.Add(1725.89, 0);
                SensorBandwidths.Add(1732.17, 0);
                SensorBandwidths.Add(1738.43, 0);
                SensorBandwidths.Add(1744.7, 0);
                SensorBandwidths.Add(1750.96, 0);
                SensorBandwidths.Add(1757.23, 0);
                SensorBandwidths.Add(1763.5, 0);
                SensorBandwidths.Add(1769.77, 0);
                SensorBandwidths.Add(1776.03, 0);
                SensorBandwidths.Add(1782.3, 0);
                SensorBandwidths.Add(1788.56, 0);
                SensorBandwidths.Add(1794.83, 0);
                SensorBandwidths.Add(1801.1, 0);
                SensorBandwidths.Add(1807.36, 0);
                SensorBandwidths.Add(1813.63, 0);
                SensorBandwidths.Add(1819.89, 0);
                SensorBandwidths.Add(1826.17, 0);
                SensorBandwidths.Add(1832.43, 0);
                SensorBandwidths.Add(1838.7, 0);
                SensorBandwidths.Add(1844.96, 0);
                SensorBandwidths.Add(1851.22, 0);
                SensorBandwidths.Add(1857.5, 0);
                SensorBandwidths.Add(1863.76, 0);
                SensorBandwidths.Add(1870.03, 0);
                SensorBandwidths.Add(1876.29, 0);
                SensorBandwidths.Add(1882.56, 0);
                SensorBandwidths.Add(1888.83, 0);
                SensorBandwidths.Add(1895.1, 0);
                SensorBandwidths.Add(1901.36, 0);
                SensorBandwidths.Add(1907.63, 0);
                SensorBandwidths.Add(1913.89, 0);
                SensorBandwidths.Add(1920.16, 0);
                SensorBandwidths.Add(1926.43, 0);
                SensorBandwidths.Add(1932.69, 0);
                SensorBandwidths.Add(1938.96, 0);
                SensorBandwidths.Add(1945.22, 0);
                SensorBandwidths.Add(1957.76, 0);
                SensorBandwidths.Add(1964.03, 0);
                SensorBandwidths.Add(1970.29, 0);
                SensorBandwidths.Add(1976.56, 0);
                SensorBandwidths.Add(1982.83, 0);
                SensorBandwidths.Add(1989.09, 0);
                SensorBandwidths.Add(1995.36, 0);
                SensorBandwidths.Add(2001.62, 0);
                SensorBandwidths.Add(2007.89, 0);
                SensorBandwidths.Add(2014.16, 0);
                SensorBandwidths.Add(2020.43, 0);
                SensorBandwidths.Add(2026.69, 0);
                SensorBandwidths.Add(2032.96, 0);
                SensorBandwidths.Add(2045.49, 0);
                SensorBandwidths.Add(2051.76, 0);
                SensorBandwidths.Add(2058.02, 0);
                SensorBandwidths.Add(2064.29, 0);
                SensorBandwidths.Add(2070.55, 0);
                SensorBandwidths.Add(2076.83, 0);
                SensorBandwidths.Add(2083.09, 0);
                SensorBandwidths.Add(2089.36, 0);
                SensorBandwidths.Add(2095.62, 0);
                SensorBandwidths.Add(2101.89, 0);
                SensorBandwidths.Add(2108.16, 0);
                SensorBandwidths.Add(2114.42, 0);
                SensorBandwidths.Add(2120.69, 0);
                SensorBandwidths.Add(2126.95, 0);
                SensorBandwidths.Add(2133.22, 0);
                SensorBandwidths.Add(2139.49, 0);
                SensorBandwidths.Add(2145.76, 0);
                SensorBandwidths.Add(2152.02, 0);
                SensorBandwidths.Add(2158.29, 0);
                SensorBandwidths.Add(2164.55, 0);
                SensorBandwidths.Add(2170.82, 0);
                SensorBandwidths.Add(2177.09, 0);
                SensorBandwidths.Add(2183.35, 0);
                SensorBandwidths.Add(2189.62, 0);
                SensorBandwidths.Add(2195.88, 0);
                SensorBandwidths.Add(2202.16, 0);
                SensorBandwidths.Add(2208.42, 0);
                SensorBandwidths.Add(2214.69, 0);
                SensorBandwidths.Add(2220.95, 0);
                SensorBandwidths.Add(2227.22, 0);
                SensorBandwidths.Add(2233.49, 0);
                SensorBandwidths.Add(2239.75, 0);
                SensorBandwidths.Add(2246.02, 0);
                SensorBandwidths.Add(2252.28, 0);
                SensorBandwidths.Add(2258.55, 0);
                SensorBandwidths.Add(2264.82, 0);
                SensorBandwidths.Add(2271.09, 0);
                SensorBandwidths.Add(2277.35, 0);
                SensorBandwidths.Add(2283.62, 0);
                SensorBandwidths.Add(2289.88, 0);
                SensorBandwidths.Add(2296.16, 0);
                SensorBandwidths.Add(2302.42, 0);
                SensorBandwidths.Add(2308.68, 0);
                SensorBandwidths.Add(2314.95, 0);
                SensorBandwidths.Add(2321.21, 0);
                SensorBandwidths.Add(2327.49, 0);
                SensorBandwidths.Add(2333.75, 0);
                SensorBandwidths.Add(2340.02, 0);
                SensorBandwidths.Add(2346.28, 0);
                SensorBandwidths.Add(2352.55, 0);
                SensorBandwidths.Add(2358.82, 0);
                SensorBandwidths.Add(2365.08, 0);
                SensorBandwidths.Add(2371.35, 0);
                SensorBandwidths.Add(2377.61, 0);
            }
            // Divider becomes the mean gap between consecutive keys. Remain starts at 0, so the
            // first key adds nothing. When enumeration follows insertion order, the sum telescopes
            // to last key minus first key: for sensor 2, (2377.61 − 1017.79) / 212 ≈ 6.41. That is
            // larger than the usual step of about 6.27 because of the gaps. With an empty table
            // this is 0 / −1, so no exception is raised.
            double Divider = 0;
            double Remain = 0;
            foreach (var oA in SensorBandwidths)
            {
                if (Remain != 0)
                {
                    Divider = Divider + (oA.Key - Remain);
                }
                Remain = oA.Key;
            }
            Divider = Divider / (SensorBandwidths.Count - 1);
            int Pointer = 0;
            // Walks the samples by index and sends each reflectance to its nearest band when the
            // distance is within 1.1 × Divider, about 7.06 for sensor 2. When several samples map
            // to the same band, each overwrites the last, so the latest one handled wins.
            while (Pointer < Wavelength.Length - 1)
            {
                // Both queries are deferred: they read Pointer and the current table again on
                // every Count, Max or Min call, so they always reflect the sample being handled.
                var LowerValues = SensorBandwidths.Where(d => d.Key <= Wavelength[Pointer]).Select(x => x.Key);
                var HiggerValues = SensorBandwidths.Where(d => d.Key > Wavelength[Pointer]).Select(x => x.Key);
                // A sample below the first key, or at or above the last key, has no neighbour on
                // one side and is skipped.
                if (LowerValues.Count() != 0 && HiggerValues.Count() != 0)
                {
                    double DivideLower = 0;
                    double DivideHigher = 0;
                    // No key in the sensor 2 table is 0, so for that table both distances are
                    // always computed.
                    if (LowerValues.Max() != 0)
                    {
                        DivideLower = Wavelength[Pointer] - LowerValues.Max();
                    }
                    if (HiggerValues.Min() != 0)
                    {
                        DivideHigher = HiggerValues.Min() - Wavelength[Pointer];
                    }
                    // Ties go to the lower band. Example for sensor 2: 1456.0 is 5.82 above
                    // 1450.18 and 6.71 below 1462.71, so 1450.18 takes the value. 1691.0 is 8.97
                    // and 9.84 away from 1682.03 and 1700.84, both beyond about 7.06, so that
                    // sample is discarded.
                    if (DivideLower <= DivideHigher && DivideLower <= (Divider * 1.1))
                    {
                        // The key is captured before Remove because the deferred query would give
                        // a different maximum afterwards. Removing and re-adding the same key
                        // replaces its value.
                        var Old = LowerValues.Max();
                        SensorBandwidths.Remove(LowerValues.Max());
                        SensorBandwidths.Add(Old, ReflectanceValues[Pointer]);
                    }
                    else if (DivideHigher <= DivideLower && DivideHigher <= (Divider * 1.1))
                    {
                        var Old = HiggerValues.Min();
                        SensorBandwidths.Remove(HiggerValues.Min());
                        SensorBandwidths.Add(Old, ReflectanceValues[Pointer]);
                    }
                }
                Pointer++;
            }
            // Only nonzero values are emitted. Bands never matched are left out, and so is a band
            // whose scaled reflectance is exactly 0. Key and value both go through
            // double.ToString(), which formats with the current culture.
            var iT = new Dictionary<string, string>();
            foreach (var oA in SensorBandwidths)
            {
                if (oA.Value != 0)
                {
                    iT.Add(oA.Key.ToString(), oA.Value.ToString());
                }
            }
            return iT;
        }

        /// <summary>
        /// Returns a new dictionary of the scores at or above Threshold. If none qualify, it falls
        /// back to the single highest non-negative score, taking the first key met when several
        /// share it. Example: with Threshold 0.5 and {A: 0.2, B: 0.4} the result is {B: 0.4}. If
        /// the fallback finds no non-negative score, including for an empty input, Max throws
        /// InvalidOperationException.
        /// </summary>
        public Dictionary<string, float> InterpretPredictedResults(float Threshold, Dictionary<string, float> AmazonPredictionResult)
        {
            var Where = AmazonPredictionResult.Where(x => x.Value >= Threshold);
            if (Where.Count() == 0)
            {
                Where = AmazonPredictionResult.Where(x => x.Value >= 0);
                var Dictionary = new Dictionary<string, float>();
                var MaxValue = Where.Max(x => x.Value);
                var MaxKey = Where.Where(x => x.Value == MaxValue).FirstOrDefault().Key;
                Dictionary.Add(MaxKey, MaxValue);
                Where = Dictionary;
            }
            // Copies the filtered pairs so the result no longer depends on the lazily evaluated
            // query over the caller's dictionary.
            var stringToGrab = new Dictionary<string, float>();
            foreach (var item in Where)
            {
                stringToGrab.Add(item.Key, item.Value);
            }
            return stringToGrab;
        }

        /// <summary>
        /// Hands feature extraction to DescribeHyperspectralGraph with a fixed 10 as its last
        /// argument, then converts the vectors into a string-to-string dictionary. No input checks
        /// are made here.
        /// </summary>
        public Dictionary<string, string> ReturnDescribedModelDictionary(double[] Wavelength, double[] ReflectanceValues, bool ApplyHull, string SensorID)
        {
            var Temp = new DescribeHyperspectralGraph();
            var FeatureVectors = Temp.CalculateFeatureVectors(Wavelength, ReflectanceValues, ApplyHull, SensorID, 10);
            return Temp.ReturnFeatureVectorsInAWSMLFormat(FeatureVectors);
        }
    }
}
