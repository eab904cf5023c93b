using Mitatix.App.Common.Components.BoundaryData.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing;
using System.Text;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    /// <summary>
    /// Writes depth columns as text into StringBuilder, one row per call.
    /// </summary>
    public interface IDepthColumnWriter
    {
        #region InitializeWithValues

        /// <summary>
        /// Use for single depths, and the next overload for from/to intervals; call one before
        /// WriteHeading.
        /// </summary>
        void InitializeWithValues(double[] depthValues);

        void InitializeWithValues(double[] fromValues, double[] toValues);

        #endregion InitializeWithValues

        /// <summary>
        /// Writes the heading.
        /// </summary>
        void WriteHeading();

        /// <summary>
        /// Writes values for the specified row, returns true if done writing.
        ///
        /// NOTE: Should still write a row where one of the lines is longer than the
        /// other (so, 3 depths in one column, 2 in the other) and return false until
        /// the row that it ends (in the example: one, two, three) and return true.  If
        /// the rows are equal, this won't be necessary.
        /// </summary>
        /// <param name="row">The row.</param>
        bool WriteValuesForRow(int row);

        /// <summary>
        /// Number of rows to write; with unequal columns the longest column sets the count.
        /// </summary>
        int RowCount { get; }
        StringBuilder StringBuilder { get; }
    }
}
