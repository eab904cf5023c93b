namespace IXTADOR.Shared.Services.General.Maths;

/// <summary>
/// Numerical first derivatives of samples spaced h apart; output has the same length as the input.
/// </summary>
class Differentiation
{
    /// <summary>
    /// Needs at least two points; with y = {0,1,4} and h = 1 the result is {1,2,3}.
    /// </summary>
    public static double[] CentralDifference(double[] y, double h)
    {
        var nx = y.Length;
        var df = new double[nx];

        for (var i = 0; i < nx; i++)
        {
            if (i == 0)  // Forward difference at the first point
            {
                df[i] = (y[i + 1] - y[i]) / h;
            }
            else if (i == nx - 1)  // Backward difference at the last point
            {
                df[i] = (y[i] - y[i - 1]) / h;
            }
            else  // Central difference for interior points
            {
                df[i] = (y[i + 1] - y[i - 1]) / (2 * h);
            }
        }

        return df;
    }
    
    /// <summary>
    /// Needs at least three points; ends use three-point one-sided formulas of the same accuracy as
    /// the interior.
    /// </summary>
    public static double[] SecondOrderCentralDifference(double[] y, double h)
    {
        var nx = y.Length;
        var df = new double[nx];
        
        for (var i = 0; i < nx; i++)
        {
            if (i == 0)  // Forward 2nd-order difference at the first point
            {
                df[i] = (-3 * y[i] + 4 * y[i + 1] - y[i + 2]) / (2 * h);
            }
            else if (i == nx - 1)  // Backward 2nd-order difference at the last point
            {
                df[i] = (y[i - 2] - 4 * y[i - 1] + 3 * y[i]) / (2 * h);
            }
            else  // Central 2nd-order difference for interior points
            {
                df[i] = (y[i + 1] - y[i - 1]) / (2 * h);
            }
        }

        return df;
    }
    
    /// <summary>
    /// Needs at least five points, because the two edge points on each side reach four samples
    /// inward.
    /// </summary>
    public static double[] FourthOrderCentralDifference(double[] y, double h)
    {
        var nx = y.Length;
        var df = new double[nx];
        
        for (var i = 0; i < nx; i++)
        {
            if (i == 0)  // Forward difference for the first point
            {
                df[i] = (-25 * y[i] + 48 * y[i + 1] - 36 * y[i + 2] + 16 * y[i + 3] - 3 * y[i + 4]) / (12 * h);
            }
            else if (i == 1)  // Offset forward difference for the second point
            {
                df[i] = (-3 * y[i - 1] - 10 * y[i] + 18 * y[i + 1] - 6 * y[i + 2] + y[i + 3]) / (12 * h);
            }
            else if (i == nx - 1)  // Backward difference for the last point
            {
                df[i] = (3 * y[i - 4] - 16 * y[i - 3] + 36 * y[i - 2] - 48 * y[i - 1] + 25 * y[i]) / (12 * h);
            }
            else if (i == nx - 2)  // Offset backward difference for the second-to-last point
            {
                df[i] = (-y[i - 3] + 6 * y[i - 2] - 18 * y[i - 1] + 10 * y[i] + 3 * y[i + 1]) / (12 * h);
            }
            else  // Central difference for interior points
            {
                df[i] = (-y[i + 2] + 8 * y[i + 1] - 8 * y[i - 1] + y[i - 2]) / (12 * h);
            }
        }

        return df;
    }
}
