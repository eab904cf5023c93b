using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IXTADOR.Shared.Services.Files.DataStructures;

namespace IXTADOR.Shared.Services.Files
{
    /// <summary>
    /// Parses any csv file into a multidementional array. Validation can be performed when retrieving the values and not
    /// when parsing.
    /// </summary>
    public class CsvParser
    {
        /// <summary>
        /// Value assigned to item in a double array that could not be parsed.
        /// </summary>
        public const int InvalidValue = -9999;

        /// <summary>
        /// The header row is at index 0 of the second array dimension. HeaderForColumn reads the
        /// header through this constant.
        /// </summary>
        private const int ColumnDimention = 0;
        private const int RowDimention = 1;

        /// <summary>
        /// Data from the files in a multidimentional array. The first index is the column and the second index is the row. Cells is populated
        /// as soon as the csv file is loaded. Therefore any lookups are just array lookups and do not provide any extra validation.
        /// </summary>
        private string[,] _cells;

        /// <summary>
        /// Row count and column count variables are initially used to populate the _cells array. Therefore any lookups can be
        /// If the csv data is empty (null or "") then rows and columns will be set to 0. This is to prevent array out of bound exceptions.
        /// </summary>
        private int _numberOfRows = -1, _numberOfColumns = -1;
        
        /// <summary>
        /// Because parsing values is expensive a cache must be created so that redudant parsing operations are not performed. The cache
        /// holds the all the double values in a column. The first value holds a number that represents the ratio of non doubles in the
        /// column compared to the total count of items in the column.
        /// </summary>
        private readonly Dictionary<int, Tuple<double, double[]>> _doubleCache = new Dictionary<int, Tuple<double, double[]>>();

        /// <summary>
        /// Only one operation per column will be performed because the first will store the values in a dictionary.
        /// </summary>
        /// <param name="csvContent"></param>
        public CsvParser(string csvContent)
        {
            try
            {
                this.Parse(csvContent);
            }
            catch (Exception e)
            {
                throw new CsvParseException("An error occurred while parsing the CSV file.", e);
            }
        }

        private void Parse(string csvContent)
        {
            _cells = ConvertToMultiDementionalArray(csvContent);
        }

        /// <summary>
        /// Converts the line separated csv values into the multidimentional array. Array quickly shows all information for
        /// a single column.
        /// </summary>
        /// <param name="csvContents"></param>
        /// <returns></returns>
        private string[,] ConvertToMultiDementionalArray(string csvContents)
        {
            if (string.IsNullOrEmpty(csvContents))
            {
                _numberOfRows = 0;
                _numberOfColumns = 0;
                return new string[_numberOfColumns, _numberOfRows];
            }
    
            // Newlines and NUL characters are turned into carriage returns so that one split
            // handles CR, LF, CRLF and NUL-terminated content alike. Because empty entries are
            // removed, blank lines never become rows.
            csvContents = csvContents.Replace('\n', '\r');
            csvContents = csvContents.Replace('\0', '\r');
            var lines = csvContents.Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);

            // Content made only of separators leaves no lines after the split, so both counts are
            // set to zero here as well.
            if (lines.Length == 0)
            {
                _numberOfRows = 0;
                _numberOfColumns = 0;
                return new string[_numberOfColumns, _numberOfRows];
            }

            _numberOfRows = lines.Length;
            // The first line sets the column count for every row. A later row with fewer fields
            // throws IndexOutOfRangeException below, which the constructor wraps in a
            // CsvParseException. Extra fields in a row are dropped.
            _numberOfColumns = lines[0].Split(',').Length;
            
            var result = new string[_numberOfColumns, _numberOfRows];

            for (var rowNumber = 0; rowNumber < _numberOfRows; rowNumber++)
            {
                // The split is a plain comma split, so quoted fields that contain commas are not
                // kept together.
                var columnsInRow = lines[rowNumber].Split(',');

                for (var columnIndex = 0; columnIndex < _numberOfColumns; columnIndex++)
                {
                    result[columnIndex, rowNumber] = columnsInRow[columnIndex];
                }
            }

            return result;
        }

        public IEnumerable<Tuple<int, string>> ColumnHeaders()
        {
            for (var columnIndex = 0; columnIndex < this.NumberOfColumns; columnIndex++)
            {
                yield return new Tuple<int, string>(columnIndex, this.HeaderForColumn(columnIndex));
            }
        } 

        /// <summary>
        /// Determines whether the whole column is a double column. When a double column is used then all
        /// values are converted to doubles and used for processing.
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        public bool IsDoubleColumn(int columnIndex)
        {
            DoubleValuesForColumn(columnIndex);
            // This reads the ratio computed by DoubleValuesForColumn. A column counts as numeric
            // only if almost none of its cells were non-empty, non-"null" text that failed to
            // parse. The first call fills the cache, so this check is a lookup after that.
            return _doubleCache.ContainsKey(columnIndex) && _doubleCache[columnIndex].Item1 < 0.0000001d;
        }

        /// <summary>
        /// Returns all the values contained in a column in the form of a string array. If the column does not exist then it
        /// returns an empty array. If there are no rows then it also returns an empty array.
        /// This operation is expenside because the whole prebuilt multidimentional array must be iterated in order to
        /// create the column array.
        /// In terms of big O this would be O(number of rows).
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        public string[] StringValuesFor(int columnIndex)
        {
            //catch column index out of bounds exceptions
            if (columnIndex >= _numberOfColumns || this.NumberOfRows <= 0)
            {
                return new string[0];
            }

            // Row 0 is the header, so a file with only a header row gives an empty array.
            var toReturn = new string[_numberOfRows - 1];

            for (var rowIndex = 1; rowIndex < _numberOfRows; rowIndex++)
            {
                toReturn[rowIndex - 1] = _cells[columnIndex, rowIndex];
            }

            return toReturn;
        }

        public Dictionary<string, LineNumberValuePair[]> DoubleDictionaryForColumns(int keyColumnIndex, int valueColumnIndex)
        {
            //if the key column index is -1 then return all values with "All" as their key.
            if (keyColumnIndex == -1)
            {
                var valuesNoKey = this.DoubleValuesForColumn(valueColumnIndex);

                var pairWithoutKey = new LineNumberValuePair[valuesNoKey.Length];
                for (var lineCount = 0; lineCount < valuesNoKey.Length; lineCount++)
                {
                    // Line numbers start at 1 here and skip the header. The value at index 0 is
                    // data row 1, which is file line 2 in DoubleDictionaryForColumns.
                    pairWithoutKey[lineCount] = new LineNumberValuePair(lineCount + 1, Math.Round(valuesNoKey[lineCount], 3));
                }
                return new Dictionary<string, LineNumberValuePair[]> { { "All", pairWithoutKey } };
            }

            if (keyColumnIndex == valueColumnIndex)
            {
                throw new ArgumentException("Key and value column indices cannot be the same.");
            }
            if (keyColumnIndex >= _numberOfColumns || valueColumnIndex >= _numberOfColumns || _numberOfRows <= 0)
            {
                throw new ArgumentOutOfRangeException("Column indices are out of bounds or there are no rows.");
            }
            var dictionaryWithStrings = new Dictionary<string, List<LineNumberValuePair>>();

            //first value is the column description
            for (var rowIndex = 1; rowIndex < _numberOfRows; rowIndex++)
            { 
                try
                {
                    var keyValue = _cells[keyColumnIndex, rowIndex];
                    var measurementValue = _cells[valueColumnIndex, rowIndex];
                    if (!string.IsNullOrWhiteSpace(keyValue))
                    {
                        //create a key if the key doesnt exist
                        var trimmedKey = keyValue.Trim();
                        if (!dictionaryWithStrings.ContainsKey(trimmedKey))
                        {
                            dictionaryWithStrings[trimmedKey] = new List<LineNumberValuePair>();
                        }
                        if (!string.IsNullOrWhiteSpace(measurementValue))
                        {
                            double result;
                            if (Double.TryParse(measurementValue, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out result))
                            {
                                // The stored line number is rowIndex + 1, the one-based line in
                                // the file, so the header is line 1. For example, rowIndex 1 is
                                // stored as line 2.
                                dictionaryWithStrings[trimmedKey].Add(new LineNumberValuePair(rowIndex + 1, Math.Round(result, 3)));
                            }
                            else
                            {
                                dictionaryWithStrings[trimmedKey].Add(new LineNumberValuePair(rowIndex + 1, CsvParser.InvalidValue));
                            }
                        }
                        else
                        {
                            // An empty value is stored as 0 and an unparseable value as
                            // InvalidValue. Both are kept so that every keyed row still has an
                            // entry.
                            dictionaryWithStrings[trimmedKey].Add(new LineNumberValuePair(rowIndex + 1, 0));
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Cannot parse key column:{0} or value column:{1} at row:{2}.", keyColumnIndex + 1, valueColumnIndex + 1, rowIndex + 1), e);
                }
            }

            // Each key's values are sorted by value, not by line number. InvalidValue entries
            // therefore come first.
            return dictionaryWithStrings.ToDictionary(pair => pair.Key, pair => pair.Value.OrderBy(x => x.Value).ToArray());
        }

        /// <summary>
        /// Get the double values for the whole column. Only the first header row is the string value as all
        /// actual values should be doubles. Uses a cache to save processing double values after the first time.
        /// In terms of big O this would be O(number of rows) the first time and then O(1) from then on because the
        /// cache is used.
        /// </summary>
        /// <param name="columnIndex">The index of the column, base 0.</param>
        /// <returns></returns>
        public double[] DoubleValuesForColumn(int columnIndex)
        {
            if (columnIndex >= _numberOfColumns || this.NumberOfRows <= 0)
            {
                return new double[0];
            }

            if (_doubleCache.ContainsKey(columnIndex))
            {
                return _doubleCache[columnIndex].Item2;
            }

            // Index i holds data row i + 1, because the header is skipped. Empty cells become 0
            // and text that fails to parse becomes InvalidValue.
            var doubleVersion = new double[_numberOfRows - 1];
            double notDoubleCount = 0;

            for (var rowIndex = 1; rowIndex < _numberOfRows; rowIndex++)
            {
                try
                {
                    if (_cells[columnIndex, rowIndex] != null && _cells[columnIndex, rowIndex].Trim().Length > 0)
                    {
                        double result;
                        if (Double.TryParse(_cells[columnIndex, rowIndex], NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out result))
                        {
                            doubleVersion[rowIndex - 1] = result;
                        }
                        else
                        {
                            doubleVersion[rowIndex - 1] = InvalidValue;
                            if (!string.IsNullOrWhiteSpace(_cells[columnIndex, rowIndex]))
                            {
                                // A literal "null" counts as a missing value, so it does not make
                                // the column non-numeric.
                                if (_cells[columnIndex, rowIndex]?.ToLowerInvariant() != "null")
                                {
                                    notDoubleCount++;
                                }
                            }
                        }
                    }
                    else
                    {
                        doubleVersion[rowIndex - 1] = 0;
                    }

                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Cannot parse column:{0} row:{1} to double.", columnIndex + 1, rowIndex + 1), e);
                }
            }

            // The ratio divides by all rows, including the header. For example, 1 bad cell in a
            // file of 101 rows gives 1/101 ≈ 0.0099. The cache entry is never removed, so each
            // column is parsed only once per instance.
            _doubleCache.Add(columnIndex, new Tuple<double, double[]>(notDoubleCount / _numberOfRows, doubleVersion));

            return doubleVersion;
        }

        public string HeaderForColumn(int columnIndex)
        {
            // Index 0 is the header row, so this returns the header text. For an empty file there
            // is no row 0 and the lookup throws.
            return columnIndex >= _numberOfColumns ? null : _cells[columnIndex, ColumnDimention];
        }

        /// <summary>
        /// Use the quick array lookup and then try to parse the value into a double if required.
        /// If the element is missing or not parsable to a double then null is returned.
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public double? DoubleValueFor(int columnIndex, int rowIndex)
        {
            var value = this.ValueFor(columnIndex, rowIndex);
            if (value == null)
            {
                return null;
            }
            double result;
            if (Double.TryParse(value, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return null;
        }
    
        public string ValueFor(int columnIndex, int rowIndex)
        {
            //cannot retrieve values out of bounds. null pointer returned instead.
            if (columnIndex >= this.NumberOfColumns || rowIndex >= this.NumberOfRows)
            {
                return null;
            }

            return _cells[columnIndex, rowIndex];
        }

        /// <summary>
        /// Returns the number of columns after the csv file to parse into the array.
        /// </summary>
        public int NumberOfColumns
        {
            get { return _numberOfColumns; }
        }

        public int NumberOfRows
        {
            get
            {
                return _numberOfRows;
            }
        }
    }
}
