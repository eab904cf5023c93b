/*
 * Sorts the data rows of CSV text by one column and keeps the header row first. The column is the
 * first of the given names found in the header, matched without regard to case. Rows are sorted as
 * numbers when every value in that column parses as a decimal, and as text otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.Report
{
    public static class CsvSorter
    {
        public static string SortCsvByColumn(string csvData, params string[] columnNames)
        {
            // Both CR and LF split lines and empty entries are dropped, so blank rows vanish and
            // the result is rejoined with Environment.NewLine.
            var lines = csvData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
            {
                throw new ArgumentException("The CSV data is empty or invalid.");
            }

            // Extract the header
            var header = lines[0].Split(',');

            // Determine the column index
            int columnIndex = -1;
            // Names are tried in the order given; with names Depth then Id and header id,depth,
            // Depth matches first and index 1 is used.
            foreach (var columnName in columnNames)
            {
                columnIndex = Array.FindIndex(header, col => col.Equals(columnName, StringComparison.OrdinalIgnoreCase));
                if (columnIndex != -1)
                {
                    break;
                }
            }
            if (columnIndex == -1)
            {
                // When no name matches, the input comes back unchanged, original line endings
                // included.
                return csvData;
            }

            // Read all rows and sort them based on the column value
            IEnumerable<string> sortedRows;
            // Values 10 and 9 sort as 9, 10 on this branch; compared as text, 10 would come first.
            if (lines.Skip(1).Select(line => line.Split(',')[columnIndex]).All(value => decimal.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _)))
            {
                sortedRows = lines.Skip(1)
                                  .Select(line => new { Line = line, Value = decimal.Parse(line.Split(',')[columnIndex], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture) })
                                  .OrderBy(row => row.Value)
                                  .Select(row => row.Line);
            }
            else
            {
                sortedRows = lines.Skip(1)
                                  .Select(line => new { Line = line, Value = line.Split(',')[columnIndex] })
                                  .OrderBy(row => row.Value)
                                  .Select(row => row.Line);
            }

            // Combine the header and sorted rows
            var result = new List<string> { string.Join(",", header) };
            result.AddRange(sortedRows);

            // Return the sorted CSV as a string
            return string.Join(Environment.NewLine, result);
        }
    }
}
