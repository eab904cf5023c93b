/*
 * Writes a from/to pair of depth columns for comma-separated output using the same order of calls
 * as the single-column writer: initialize, then WriteHeading, then one WriteValuesForRow per row.
 * Given separate from and to arrays, it copies each row's pair. Given one array of point depths,
 * it turns each point into an interval bounded by the midpoints to its nearest valid neighbours.
 * Each row then touches the next without overlap. Rows whose depths are missing produce no text
 * and return false.
 */
using System.Globalization;
using System.Text;
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class FromToDepthColumnWriter : IDepthColumnWriter
    {
        private readonly string _fromColumnName;
        private readonly string _toColumnName;
        private double[] _depthValues;
        private double[] _fromDepthValues;
        private double[] _toDepthValues;
        private bool _useSingleDepthColumn;

        public StringBuilder StringBuilder { get; } = new StringBuilder();

        public FromToDepthColumnWriter(string fromColumnName, string toColumnName)
        {
            _fromColumnName = fromColumnName;
            _toColumnName = toColumnName;
        }

        public void InitializeWithValues(double[] depthValues)
        {
            _depthValues = depthValues;
            _useSingleDepthColumn = true;
        }

        public void InitializeWithValues(double[] fromValues, double[] toValues)
        {
            _fromDepthValues = fromValues;
            _toDepthValues = toValues;
            _useSingleDepthColumn = false;
        }

        public void WriteHeading()
        {
            StringBuilder.Clear();
            // The two names are comma-joined to match the two comma-joined values written per row.
            StringBuilder.Append(_fromColumnName + "," + _toColumnName);
        }

        private double ValueBefore(int row)
        {
            // Scans backwards past missing entries, so a gap in the data does not shorten the
            // interval. It returns the invalid marker when no earlier valid depth exists.
            for (var i = row - 1; i >= 0; i--)
            {
                var depth = _depthValues[i];

                if (depth != CsvParser.InvalidValue)
                    return depth;
            }

            return CsvParser.InvalidValue;
        }

        private double ValueAfter(int row)
        {
            for (var i = row + 1; i < _depthValues.Length; i++)
            {
                var depth = _depthValues[i];

                if (depth != CsvParser.InvalidValue)
                    return depth;
            }

            return CsvParser.InvalidValue;
        }

        /// <summary>
        /// Appends the row's from and to depths. From two columns they are taken as given; from a
        /// single column the row covers from halfway to the depth before it to halfway to the
        /// depth after it (its own depth at either end). Returns false and writes nothing when a
        /// needed depth is missing (-9999).
        /// </summary>
        public bool WriteValuesForRow(int row)
        {
            double from, to;
            if (_useSingleDepthColumn)
            {
                // In this mode, row must lie inside _depthValues; unlike the two-array branch,
                // there is no bounds check.
                var depth = _depthValues[row];
                if (depth == CsvParser.InvalidValue)
                    return false;

                var before = ValueBefore(row);
                var after = ValueAfter(row);
                // Example with depths [10, missing, 20, 30]: row 0 has no predecessor, giving from
                // 10 and to (10+20)/2 = 15. Row 2 gives (10+20)/2 = 15 to (20+30)/2 = 25. Row 3
                // gives 25 to 30.
                from = before == CsvParser.InvalidValue ? depth : (before + depth) / 2;
                to = after == CsvParser.InvalidValue ? depth : (depth + after) / 2;
            }
            else
            {
                // _fromDepthValues must be non-null here. A row past the end of either array
                // counts as missing.
                from = row < _fromDepthValues.Length ? _fromDepthValues[row] : CsvParser.InvalidValue;
                to = _toDepthValues != null && row < _toDepthValues.Length ? _toDepthValues[row] : CsvParser.InvalidValue;
                if (from == CsvParser.InvalidValue || to == CsvParser.InvalidValue)
                    return false;
            }

            // Invariant culture keeps "." as the decimal mark, so the comma between from and to
            // stays the only separator.
            StringBuilder.Append(from.ToString(CultureInfo.InvariantCulture) + "," + to.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        /// <summary>
        /// Counts rows from the single array or from the from array, depending on the mode; it is 0
        /// when uninitialized.
        /// </summary>
        public int RowCount => _useSingleDepthColumn ? _depthValues?.Length ?? 0 : _fromDepthValues?.Length ?? 0;
    }
}
