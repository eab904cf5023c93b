using System;
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.General.Maths;

/// <summary>
/// The purpose of this class is to get a good fit line for a line with data noise.
/// Ex: given (x1 , y1) , (x2 , y2), find the x to y relationship which is most likely 
/// to be expected. 
/// (0,0)
/// (1,3)
/// (2.1,6.3)
/// (3,9)
/// (4,12)
/// our function would output y = ~3x with some error factor
/// 
/// Lastly, the slope of a line is based off a difference of y/difference of x
/// or m = (y2 - y1) / (x2 - x1) = rise/run, 
///
/// and most lines follow the formula y = mx + b
/// y2 = m(x2) + b i.e. substituting (y2 -> mx + b, y1 -> m(x1) + b)
/// (y2 - y1) = m(x2 - x1) 
/// y2 - y1 = mx2 - mx1...
/// </summary>
public class LinearRegression
{
    /// <summary>
    /// Calculates a line of best fit using linear regression and optimizes for least squares error
    /// for a given x and y coordinate
    /// </summary>
    public static LinearRegressionResult CalculateBestFit(List<double> yValues, List<double> zValues)
    {
        // Regresses yValues on zValues: A is the slope and C the intercept of y = A·z + C.
        if (yValues.Count != zValues.Count)
        {
            throw new ArgumentException("The number of elements in yValues and zValues must be the same.");
        }

        var count = yValues.Count;
        // An empty list makes Average throw InvalidOperationException.
        var meanY = yValues.Average();
        var meanZ = zValues.Average();
        
        var numerator = 0.0; // Sum of (x_i - mean_x) * (y_i - mean_y)
        var denominator = 0.0; // Sum of (x_i - mean_x)^2
        
        for (var i = 0; i < count; i++)
        {
            var newZValue = zValues[i] - meanZ;
            var newYValue = yValues[i] - meanY;
            numerator += newZValue * newYValue;
            denominator += newZValue * newZValue;
        }

        // Identical z values give a zero denominator, so the slope is NaN or infinite.
        var slope = numerator / denominator;
        
        // Calculate the y-intercept: c = mean_y - m * mean_x
        var C = meanY - slope * meanZ;

        return new LinearRegressionResult
        {
            A = slope,
            C = C
        };
    }
    
    /// <summary>
    /// Takes a multi-dimensional array of xyz coordinates in the form of
    /// double[coordinateCount][x,y,z] and optimizes a linear fit along the xz axis
    /// using linear regression, reducing error.  If there are coordinates with null
    /// data in the y axis, it will skip those points, but they can be interpolated once
    /// this optimization has been performed.
    /// </summary>
    /// <param name="data">data in the form of double[][] {{x,y,z},{x,y,z}, ...}</param>
    public static LinearRegressionResult CalculateBestFitForXyzData(double[][] data)
    {
        // A null row makes this throw NullReferenceException before the argument check.
        if (data == null || data.Any(row => row.Length != 3))
        {
            throw new ArgumentException("Each row in the data array must contain exactly three elements [x, y, z].");
        }

        var yValues = new List<double>();
        var zValues = new List<double>();
        foreach (var row in data)
        {
            // Rows with NaN in y or z are skipped; if all are skipped the Average below throws.
            if (!double.IsNaN(row[1]) && !double.IsNaN(row[2]))
            {
                yValues.Add(row[1]);
                zValues.Add(row[2]);
            }
        }
        
        var count = yValues.Count;
        var meanY = yValues.Average();
        var meanZ = zValues.Average();

        var numerator = 0.0; // Sum of (x_i - mean_x) * (y_i - mean_y)
        var denominator = 0.0; // Sum of (x_i - mean_x)^2

        for (var i = 0; i < count; i++)
        {
            var newZValue = zValues[i] - meanZ;
            var newYValue = yValues[i] - meanY;
            numerator += newZValue * newYValue;
            denominator += newZValue * newZValue;
        }

        // For (z,y) = (0,0),(1,3),(2,6) the slope is 3 and C is 0.
        var slope = numerator / denominator;

        // Calculate the y-intercept: c = mean_y - m * mean_x
        var C = meanY - slope * meanZ;

        return new LinearRegressionResult
        {
            A = slope,
            C = C
        };
    }

    /// <summary>
    /// Takes a multi-dimensional array of xyz coordinates in the form of
    /// double[coordinateCount][x,y,z] and applies linear regression fit parameters along the xz axis
    /// reducing error.  If there are coordinates with null
    /// data in the y axis, it will skip those points, but they can be interpolated after.
    /// </summary>
    /// <param name="data">data in the form of double[][] {{x,y,z},{x,y,z}, ...}</param>
    /// <param name="result">The LinearRegressionResult containing slope and y-intercept</param>
    public static void ApplyBestFit(double[][] data, LinearRegressionResult result)
    {
        foreach (var row in data)
        {
            // Overwrites z in place, mapping it onto the y scale; rows skipped by the fit are
            // transformed too.
            row[2] = result.A * row[2] + result.C;
        }
    }

    /// <summary>
    /// Takes a List of double[][] arrays, with each double[][] array being a set of xy or xz pair values.
    /// These arrays must be double[][] {{x,y}, {x,y}, ...} or ({x,z}, {x,z} ...}, where the x values are paired.
    /// The arrays must be the same length, and a linear regression is performed along the xz axis, reducing error.
    /// </summary>
    /// <param name="data">List of two-dimensional arrays of xy and xz coordinate pairs</param>
    public static LinearRegressionResult CalculateBestFitForXyData(List<double[][]> data)
    {
        // Exactly two series are required; the first supplies y, the second z, paired by index,
        // not by x.
        if (data == null || data.Count != 2)
        {
            throw new ArgumentException("Data must contain exactly two arrays: one for [x, y] and one for [x, z].");
        }

        // Flatten the array of double[] into a List<double> for easier manipulation
        var yValues = data[0].Select(row => row[1]).ToList();
        // Column 1 of each row is read; the x in column 0 is ignored.
        var zValues = data[1].Select(row => row[1]).ToList();

        if (yValues.Count != zValues.Count)
        {
            throw new ArgumentException("The arrays for [x, y] and [x, z] must have the same number of elements.");
        }

        var count = yValues.Count;
        var meanY = yValues.Average();
        var meanZ = zValues.Average();

        var numerator = 0.0; // Sum of (z_i - mean_z) * (y_i - mean_y)
        var denominator = 0.0; // Sum of (z_i - mean_z)^2

        for (var i = 0; i < count; i++)
        {
            var newZValue = zValues[i] - meanZ;
            var newYValue = yValues[i] - meanY;

            numerator += newZValue * newYValue;
            denominator += newZValue * newZValue;
        }

        var slope = numerator / denominator;

        // Calculate the y-intercept: c = mean_y - slope * mean_z
        var C = meanY - slope * meanZ;

        return new LinearRegressionResult
        {
            A = slope,
            C = C
        };
    }

    /// <summary>
    /// Takes a List of double[][] arrays, with each double[][] array being a set of xy or xz pair values.
    /// These arrays must be double[][] {{x,y}, {x,y}, ...} or ({x,z}, {x,z} ...}, where the x values are paired.
    /// The arrays must be the same length, and a linear regression is performed along the xz axis, reducing error.
    /// </summary>
    /// <param name="data">List of two-dimensional arrays of xy and xz coordinate pairs</param>
    /// <param name="result">The LinearRegressionResult containing slope and y-intercept</param>
    public static void ApplyBestFit(List<double[][]> data, LinearRegressionResult result)
    {
        foreach (var row in data[1])
        {
            // Only the second series is rewritten in place; the first stays as the reference.
            row[1] = result.A * row[1] + result.C;
        }
    }
}

/// <summary>
/// Simple Y = mx + b linear storage class
/// </summary>
public class LinearRegressionResult
{
    public double A { get; set; } // Slope (m)
    public double C { get; set; } // Y-intercept (b)
}
