/*
 * Converts each CRLF, LF or lone CR to one target line ending, defaulting to the platform newline,
 * and strips NUL characters; null or empty input is returned as is.
 */
using System;
using System.Text.RegularExpressions;

namespace Mitatix.App.Common.Services.Report.ReportFormatters
{
    public class LineEndingNormalizerFormatter : IReportFormatter
    {
        private readonly string _targetLineEnding;

        public LineEndingNormalizerFormatter(string targetLineEnding = null)
        {
            _targetLineEnding = targetLineEnding ?? Environment.NewLine;
        }

        public string Execute(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // CRLF is listed first in the alternation, so each pair becomes one line ending rather
            // than two.
            var result = Regex.Replace(input, @"\r\n|\n|\r", _targetLineEnding);
            return result.Replace("\0", "");
        }
    }
}
