/*
 * Numeric tolerances for comparing floating-point values.
 */
namespace IXTADOR.Shared.Services.General
{
    public class GlobalConstants
    {
        public const double Epsilon = 0.000001;
        public const double DoubleEqualCheck = 0.0000001;
    }
}
