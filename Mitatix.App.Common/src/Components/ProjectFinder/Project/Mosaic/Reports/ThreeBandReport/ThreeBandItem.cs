/*
 * Holds the depth report chosen for one band of a three-band report and keeps that report's base
 * view model linked to the parent three-band report view model. Changing the selection unlinks the
 * previous report before linking the new one, and disposing unlinks the current one. Boundary and
 * empty display models have no base report view model, so they are never linked.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport
{
    public class ThreeBandItem : IDisposable
    {
        #region Private Variables
        private DepthReportDisplayModel _selectedLinkableDepthReport;
        private bool _disposed;
        #endregion

        #region Constructor
        public ThreeBandItem(ThreeBandReportViewModel parent)
        {
            Parent = parent;
        }
        #endregion

        public ThreeBandReportViewModel Parent { get; private set; }

        public DepthReportDisplayModel SelectedLinkableDepthReport
        {
            get
            {
                return _selectedLinkableDepthReport;
            }
            set
            {
                // Null is ignored, so once a report is selected it can only be replaced, not
                // cleared; the same instance again does nothing.
                if (value == null)
                {
                    return;
                }

                if (_selectedLinkableDepthReport == value)
                    return;

                // The old model is kept in a local because the field is overwritten before the
                // unlink and link calls.
                var oldReport = _selectedLinkableDepthReport;
                _selectedLinkableDepthReport = value;
                UnlinkSelectedLinkableDepthReport(oldReport);
                LinkSelectedLinkableDepthReport(_selectedLinkableDepthReport);
            }
        }

        public DepthSeries SelectedSeries { get; internal set; }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing, so disposal unlinks the current report at
            // most once.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                UnlinkSelectedLinkableDepthReport(_selectedLinkableDepthReport);
            }

            _disposed = true;
        }

        /// <summary>
        /// The parameter shadows the field of the same name, so both helpers act on the model
        /// passed in, not on the current selection.
        /// </summary>
        public void UnlinkSelectedLinkableDepthReport(DepthReportDisplayModel _selectedLinkableDepthReport)
        {
            if (_selectedLinkableDepthReport?.BaseReportViewModel != null)
            {
                _selectedLinkableDepthReport.BaseReportViewModel.UnlinkReference(Parent);
            }
        }

        public void LinkSelectedLinkableDepthReport(DepthReportDisplayModel _selectedLinkableDepthReport)
        {
            if (_selectedLinkableDepthReport?.BaseReportViewModel != null)
            {
                _selectedLinkableDepthReport.BaseReportViewModel.LinkReference(Parent);
            }
        }
    }
}
