/*
 * Holds the minimum, maximum and exclusion flag being edited for a report range. Editing starts
 * from the previous range if one is given, or else from the full range. The Done and Cancel
 * commands pass only a Result to the handler, so the caller reads the chosen values from the
 * properties. AutoCalculate is defined, but neither command here raises it.
 */
using System;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports
{
  public class ReportRangeSelector
  {
    public enum Result
    {
      NoOp,
      RangeSet,
      AutoCalculate
    }

    #region ## Properties

    public ReportRange TotalRange { get; }

    public ReportRange PreEditRange { get; }

    public double SelectedMinValue { get; set; }

    public double SelectedMaxValue { get; set; }

    public bool RangeValuesExcluded { get; set; }

    #endregion

    #region ## Constructor

    public ReportRangeSelector(ReportRange totalRange, ReportRange preEditRange, Action<Result> handleResult)
    {
      // The handler and the total range are required, while preEditRange may be null.
      if (handleResult == null) { throw new ArgumentNullException(nameof(handleResult)); }
      if (totalRange == null) { throw new ArgumentNullException(nameof(totalRange)); }

      TotalRange = totalRange;
      PreEditRange = preEditRange;
      _handleResult = handleResult;

      if (PreEditRange != null)
      {
        SelectedMinValue = PreEditRange.From;
        SelectedMaxValue = PreEditRange.To;
        RangeValuesExcluded = PreEditRange.IsExcluded;
      }
      else
      {
        // Without a previous range, the selection starts out covering the whole total range and
        // not excluded.
        SelectedMinValue = TotalRange.From;
        SelectedMaxValue = TotalRange.To;
        RangeValuesExcluded = false;
      }
    }

    #endregion

    #region ## Fields

    private Action<Result> _handleResult;

    #endregion

    #region ## Commands

    /// <summary>
    /// Each read creates a new command. Nothing here checks that the minimum is at most the maximum
    /// or that the values lie within TotalRange.
    /// </summary>
    public ICommand DoneCommand => new MvxCommand(() => { _handleResult.Invoke(Result.RangeSet); });

    public ICommand CancelCommand => new MvxCommand(() => { _handleResult.Invoke(Result.NoOp); });

    #endregion
  }
}
