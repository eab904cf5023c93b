/*
 * Blanks out the placeholder values null, #n/a, infinity and nan in report lines, matching
 * case-insensitively, and by default leaves the first line untouched as a header. Lines are
 * rejoined with the platform newline, and trailing newline characters are trimmed from the result.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Mitatix.App.Common.Services.Report.ReportFormatters
{
    public class NullToEmptyStringReportFormatter : IReportFormatter
    {
        private readonly List<string> _replacementSearchStrings;
        private readonly bool _skipHeader;

        public NullToEmptyStringReportFormatter(bool skipHeader = true)
        {
            _replacementSearchStrings = new List<string>
            {
                "null",
                "#n/a",
                "infinity",
                "nan"
            };
            _skipHeader = skipHeader;
        }

        private static string ReplaceCaseInsensitive(string input, string search, string replacement)
        {
            var result = Regex.Replace(
                input,
                Regex.Escape(search),
                replacement.Replace("$", "$$"),
                RegexOptions.IgnoreCase);
            return result;
        }

        public string Execute(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Splits only on the platform newline and drops empty lines, so blank lines vanish,
            // and input with other line endings stays a single line.
            string[] lines = input.Split(new[] {System.Environment.NewLine}, System.StringSplitOptions.RemoveEmptyEntries);
            var s = new StringBuilder();
            int startAt = _skipHeader ? 1 : 0;
            // The header line is copied verbatim; with no lines, nothing is written.
            if (_skipHeader && lines.Length != 0)
            {
                s.AppendLine(lines[0]);
            }

            for (var index = startAt; index < lines.Length; index++)
            {
                string line = lines[index];
                foreach (string replacementSearchString in _replacementSearchStrings)
                {
                    // Matches substrings anywhere in the line, e.g. "NULL,5,#N/A" becomes ",5,",
                    // and a line that matches entirely is still kept as a blank line.
                    line = ReplaceCaseInsensitive(line, replacementSearchString, "");
                }
                
                s.AppendLine(line);
            }

            // Strips the newline left by the last AppendLine, together with any blank lines at the
            // end.
            return s.ToString().TrimEnd(System.Environment.NewLine.ToCharArray());
        }
    }
}
