namespace Mitatix.App.Common.Services.Report
{
    /// <summary>
    /// Formatter step that receives html and returns the transformed text.
    /// </summary>
    public interface IReportFormatter
    {
        /// <summary>
        /// Executes the formatting of the given input.
        /// </summary>
        /// <param name="input">The html input for parsing</param>
        /// <returns>The returned data</returns>
        string Execute(string input);
    }
}
