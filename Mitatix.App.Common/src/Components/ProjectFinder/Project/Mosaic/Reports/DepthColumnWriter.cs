/*
 * Writes a single depth column into its own StringBuilder for comma-separated output. Callers
 * first choose a mode through one of the InitializeWithValues overloads. They then call
 * WriteHeading, which clears the builder and starts it with the column name, followed by
 * WriteValuesForRow for rows below RowCount. No separators or line breaks are added here, so the
 * caller must supply them between calls.
 */
using System.Globalization;
using System.Text;
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class DepthColumnWriter : IDepthColumnWriter
    {
        private double[] _depthValues;
        private double[] _fromDepthValues;
        private double[] _toDepthValues;
        /// <summary>
        /// This flag is set by whichever overload ran last. Arrays from the other overload stay
        /// stored but are ignored.
        /// </summary>
        private bool _useSingleDepthColumn;

        public StringBuilder StringBuilder { get; } = new StringBuilder();

        public DepthColumnWriter(string columnName) => ColumnName = columnName;

        public string ColumnName { get; }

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
            StringBuilder.Append(ColumnName);
        }

        /// <summary>
        /// Appends the row's depth (the from depth when two columns were given); returns false and
        /// writes nothing when the row has no depth (-9999).
        /// </summary>
        public bool WriteValuesForRow(int row)
        {
            var values = _useSingleDepthColumn ? _depthValues : _fromDepthValues;
            // A null array or a row past its end is treated like a missing depth, so the method
            // returns false instead of throwing.
            var depth = values != null && row < values.Length ? values[row] : CsvParser.InvalidValue;

            if (depth == CsvParser.InvalidValue)
                return false;

            // Invariant culture keeps "." as the decimal mark on every locale. For example, 12.5
            // is written as "12.5", not as "12,5", which would split into two columns.
            StringBuilder.Append(depth.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        /// <summary>
        /// Follows the chosen mode and is 0 when no array was given.
        /// </summary>
        public int RowCount => _useSingleDepthColumn ? _depthValues?.Length ?? 0 : _fromDepthValues?.Length ?? 0;
    }
}
