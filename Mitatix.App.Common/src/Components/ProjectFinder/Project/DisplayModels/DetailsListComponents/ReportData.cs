/*
 * Reports, for one borehole, how many reports are available against a maximum set of reports, and
 * builds a warning when reports in the same interval disagree on their line counts.
 * AvailableReports is read live from the borehole on every access, while MaxAvailableReports is
 * assigned from outside; Numerator, Denominator and SortBy are all derived on demand. Update,
 * which OnResume also runs, raises notifications for the fraction and both collections so bound
 * views re-read the live data, then recomputes the warning text. HasWarning follows
 * WarningMessage, which is null when there is nothing to report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.UserControls.Interfaces.Dependencies;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public class ReportData : IFractionData, INotifyPropertyChanged, IReportComponent, IWarning, IDependent
    {
        private IEnumerable<ReportAvailabilityModel> maxAvailableReports;
        private string warningMessage;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler changedEventHandler = this.PropertyChanged;
            if (changedEventHandler == null)
                return;
            changedEventHandler((object)this, new PropertyChangedEventArgs(propertyName));
        }

        public int? Denominator
        {
            get
            {
                IEnumerable<ReportAvailabilityModel> maxAvailableReports = this.MaxAvailableReports;
                // Null while MaxAvailableReports has not been set; an assigned empty sequence
                // gives 0.
                return maxAvailableReports == null ? new int?() : new int?(maxAvailableReports.Count<ReportAvailabilityModel>());
            }
        }

        public int Numerator
        {
            get
            {
                IEnumerable<ReportAvailabilityModel> availableReports = this.AvailableReports;
                return availableReports == null ? 0 : availableReports.Count<ReportAvailabilityModel>();
            }
        }

        public IEnumerable<ReportAvailabilityModel> MaxAvailableReports
        {
            get
            {
                return this.maxAvailableReports;
            }
            set
            {
                ReportData reportData = this;
                if (object.Equals((object) this.maxAvailableReports, (object) value))
                    return;
                this.maxAvailableReports = value;
                reportData.OnPropertyChanged("Denominator");
                reportData.OnPropertyChanged("SortBy");
                reportData.OnPropertyChanged(nameof (MaxAvailableReports));
            }
        }

        /// <summary>
        /// Not cached: every read goes to the borehole, so the count can change without any setter
        /// here running, which is why Update raises the notifications itself.
        /// </summary>
        public IEnumerable<ReportAvailabilityModel> AvailableReports => this.Borehole.ReportAvailability;

        public object SortBy
        {
            get
            {
                // With no maximum known this returns the raw count as a float, e.g. 3 reports
                // gives 3.0; otherwise it returns the ratio, e.g. 3 of 4 gives 0.75. On that path
                // the second HasValue check always passes, so a float ratio is returned.
                int? denominator = this.Denominator;
                if (!denominator.HasValue)
                    return (object) (float) this.Numerator;
                float numerator = (float) this.Numerator;
                denominator = this.Denominator;
                float? floatDenominator;
                if (!denominator.HasValue)
                {
                    floatDenominator = new float?();
                }
                else
                {
                    denominator = this.Denominator;
                    floatDenominator = new float?((float) denominator.GetValueOrDefault());
                }
                return !floatDenominator.HasValue ? new float?() : new float?(numerator / floatDenominator.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Set once in the constructor; AvailableReports dereferences it on every read, so it must
        /// not be null.
        /// </summary>
        public BoreholeState Borehole { get; }

        public string Name { get; } = "Reports";

        public string WarningMessage
        {
            get
            {
                return this.warningMessage;
            }
            set
            {
                ReportData reportData = this;
                // Ordinal comparison, so only an exact change of text notifies, and setting null
                // over null does nothing.
                if (string.Equals(this.warningMessage, value, StringComparison.Ordinal))
                    return;
                this.warningMessage = value;
                reportData.OnPropertyChanged("HasWarning");
                reportData.OnPropertyChanged(nameof(WarningMessage));
            }
        }

        public bool HasWarning => !string.IsNullOrEmpty(this.warningMessage);

        public IBaseDependency BaseDependency { get; }

        public ReportData(BoreholeState borehole)
        {
            Borehole = borehole;
        }

        public void OnResume()
        {
            this.Update();
        }

        public void Update()
        {
            OnPropertyChanged("Denominator");
            OnPropertyChanged(nameof (Numerator));
            OnPropertyChanged("MaxAvailableReports");
            OnPropertyChanged(nameof (AvailableReports));
            UpdateWarning();
        }

        public void UpdateWarning()
        {
            // The setter skips its notifications when the text is unchanged, so both names are
            // raised again here in every case.
            WarningMessage = GetLineCountWarning();
            OnPropertyChanged(nameof (WarningMessage));
            OnPropertyChanged("HasWarning");
        }

        private string GetLineCountWarning()
        {
            // No available reports means no warning.
            if (AvailableReports == null || !AvailableReports.Any())
                return null;
            // Only reports with a known line count are compared, and those whose Sensor equals the
            // excluded enum value are left out.
            IEnumerable<ReportAvailabilityModel> source = AvailableReports.Where(r => r.LineCount.HasValue && r.Sensor != Sensor.HyLogger3);
            if (!source.Any())
                return null;
            // If every remaining count is 0 or negative there is no positive maximum to compare
            // against, so one generic warning is returned in place of the per-interval list.
            if (source.All(r =>
            {
                int? lineCount = r.LineCount;
                int num = 0;
                return lineCount.GetValueOrDefault() <= num && lineCount.HasValue;
            }))
                return "Warning: The line count is not valid. Please check the reports.";
            // Reports are compared only with others under the same interval name.
            var intervalGroups = source.GroupBy(r => r.IntervalName);
            var sb = new StringBuilder();
            bool hasAnyWarning = false;
            foreach (var intervalGroup in intervalGroups)
            {
                string intervalName = intervalGroup.Key;
                // LineCount always has a value here because the filter above kept only reports
                // with a count.
                int maxLineCount = intervalGroup.Max(r => r.LineCount.Value);
                // A group whose largest count is 0 or less is skipped, even when other intervals
                // have positive counts.
                if (maxLineCount > 0)
                {
                    // E.g. counts 120, 120 and 95 in one interval give a maximum of 120 and list
                    // only the report with 95; reports equal to the maximum are never listed.
                    List<ReportAvailabilityModel> list = intervalGroup.Where(r =>
                    {
                        int? lineCount = r.LineCount;
                        return lineCount.GetValueOrDefault() < maxLineCount & lineCount.HasValue;
                    }).ToList();
                    if (list.Any())
                    {
                        hasAnyWarning = true;
                        // Each interval with shortfalls adds a heading line naming its maximum,
                        // followed by one indented line per short report.
                        sb.AppendLine($"Interval '{intervalName}' has reports with fewer lines than the maximum ({maxLineCount}):");
                        foreach (var report in list)
                            sb.AppendLine($"  - {report.ReportName} (Lines: {report.LineCount})");
                    }
                }
            }
            // When every interval's reports match their maximum the builder stays empty, so null
            // is returned rather than empty text.
            if (!hasAnyWarning)
                return null;
            // TrimEnd drops the trailing newline left by the last AppendLine.
            return sb.ToString().TrimEnd();
        }
    }
}
