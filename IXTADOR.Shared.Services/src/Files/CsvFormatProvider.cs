/*
 * Supplies invariant-culture formatting for CSV values, with its own copy of the invariant number
 * format using '.' as decimal separator and no group separator; every other format request is
 * answered by the invariant culture.
 */
using System;
using System.Globalization;

namespace IXTADOR.Shared.Services.Files
{
    public class CsvFormatProvider : IFormatProvider
    {
        private readonly NumberFormatInfo _numberFormat;

        private static readonly CsvFormatProvider _instance = new CsvFormatProvider();

        public static CsvFormatProvider Instance
        {
            get { return _instance; }
        }

        private CsvFormatProvider()
        {
            // The invariant NumberFormatInfo is read-only; Clone returns a writable copy so the
            // two setters below do not throw.
            _numberFormat = (NumberFormatInfo) CultureInfo.InvariantCulture.NumberFormat.Clone();
            _numberFormat.NumberDecimalSeparator = ".";
            _numberFormat.NumberGroupSeparator = string.Empty;
        }

        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(NumberFormatInfo))
            {
                return _numberFormat;
            }

            return CultureInfo.InvariantCulture.GetFormat(formatType);
        }
    }
}
