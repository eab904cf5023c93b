/*
 * Wraps one spectral report, mineral report or boundary item, chosen by the constructor, behind
 * one set of display properties for a hover drop-down list, with an empty form that stands for no
 * report. Each getter asks the wrapped object and falls back to a fixed default when none is set.
 * Visibility changes are written through to the wrapped object and announced through
 * PropertyChanged. Side-panel link and hover state are read from the current report settings side
 * panel, and are re-announced only when their Notify methods are called. The extension class keeps
 * an observable list of these models in step with a fresh list, in place and by Order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.SidePanels;
using Mitatix.App.Common.UserControls;
using IXTADOR.Shared.Services.Report;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels
{
    /// <summary>
    /// Each constructor sets at most one of the three get-only wrapped objects, so at most one is
    /// non-null and the order in which the getters test them does not change their result.
    /// </summary>
    public class DepthReportDisplayModel : INotifyPropertyChanged, ICustomHoverDropDownItem
    {
        #region Events/Notify property changed

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The empty model gives Title and UniqueId "None", Order -1, IsPrivate true and Visibile
        /// true, and null for the other lookups.
        /// </summary>
        public DepthReportDisplayModel()
        {
            ReportType = ReportType.None;
        }

        public DepthReportDisplayModel(SciSpectralReportViewModel report)
        {
            SpectralReport = report;
            ReportType = ReportType.SingleSeriesSelection;
        }

        public DepthReportDisplayModel(SciMineralReportViewModel report)
        {
            MineralReport = report;
            ReportType = ReportType.MultiSeriesSelection;
        }

        public DepthReportDisplayModel(IBoundaryItem boundaryItem)
        {
            BoundaryItem = boundaryItem;
            ReportType = ReportType.Boundary;
        }

        #endregion

        #region Public methods and properties

        /// <summary>
        /// Only the two report kinds share this base type, so boundary and empty models return
        /// null, which also makes CanChangeVisiblity false and stops ThreeBandItem from linking
        /// them.
        /// </summary>
        public BaseReportViewModel BaseReportViewModel
        {
            get
            {
                if (SpectralReport != null)
                    return SpectralReport;

                if (MineralReport != null)
                    return MineralReport;

                return null;
            }
        }

        public ReportType ReportType { get; }

        /// <summary>
        /// Unlike BaseReportViewModel this also covers boundary items; SynchronizeWith matches
        /// models by reference equality on this value, so two models wrapping the same object count
        /// as one entry.
        /// </summary>
        public IBoreholeItem ViewModel
        {
            get
            {
                if (SpectralReport != null)
                    return SpectralReport;

                if (MineralReport != null)
                    return MineralReport;

                if (BoundaryItem != null)
                    return BoundaryItem;

                return null;
            }
        }

        /// <summary>
        /// Reports are shifted by 99 so they sort after boundary items with small raw orders: a
        /// mineral report of order 2 gives 101, while a boundary item of order 50 stays 50. The
        /// empty model gives -1, ahead of any non-negative order.
        /// </summary>
        public int Order
        {
            get
            {
                if (MineralReport != null)
                {
                    return MineralReport.Order + 99;
                }

                if (SpectralReport != null)
                {
                    return SpectralReport.Order + 99;
                }

                if (BoundaryItem != null)
                {
                    return BoundaryItem.Order;
                }

                return -1;
            }
        }

        public SciSpectralReportViewModel SpectralReport { get; }

        public SciMineralReportViewModel MineralReport { get; }

        public IBoundaryItem BoundaryItem { get; }

        /// <summary>
        /// Null for boundary and empty models.
        /// </summary>
        public DefaultDepthReport DepthReport => SpectralReport?.DepthReport ?? MineralReport?.DepthReport;

        /// <summary>
        /// Only this property gives the empty model a text, "None"; ReportName, ReportDescription
        /// and AliasName return null for it.
        /// </summary>
        public string Title
        {
            get
            {
                if (MineralReport != null)
                {
                    return MineralReport.Title;
                }

                if (SpectralReport != null)
                {
                    return SpectralReport.Title;
                }

                if (BoundaryItem != null)
                {
                    return BoundaryItem.Title;
                }

                return "None";
            }
        }

        public string ReportName
        {
            get
            {
                if (MineralReport != null)
                {
                    return MineralReport.ReportName;
                }

                if (SpectralReport != null)
                {
                    return SpectralReport.ReportName;
                }

                if (BoundaryItem != null)
                {
                    return BoundaryItem.ReportName;
                }

                return null;
            }
        }

        public string ReportDescription
        {
            get
            {
                if (MineralReport != null)
                {
                    return MineralReport.ReportDescription;
                }

                if (SpectralReport != null)
                {
                    return SpectralReport.ReportDescription;
                }

                if (BoundaryItem != null)
                {
                    return BoundaryItem.ReportDescription;
                }

                return null;
            }
        }

        public string AliasName
        {
            get
            {
                if (MineralReport != null)
                {
                    return MineralReport.AliasName;
                }

                if (SpectralReport != null)
                {
                    return SpectralReport.AliasName;
                }

                if (BoundaryItem != null)
                {
                    return BoundaryItem.AliasName;
                }

                return null;
            }
        }

        /// <summary>
        /// Boundary items have no interval or sensor here, so Interval, SensorType and SensorTitle
        /// return null for them as well as for the empty model.
        /// </summary>
        public double? Interval
        {
            get
            {
                if (MineralReport != null)
                {
                    return MineralReport.Interval;
                }

                if (SpectralReport != null)
                {
                    return SpectralReport.Interval;
                }

                return null;
            }
        }

        public int? SensorType
        {
            get
            {
                if (MineralReport != null)
                {
                    return MineralReport.SensorType;
                }

                if (SpectralReport != null)
                {
                    return SpectralReport.SensorType;
                }

                return null;
            }
        }

        /// <summary>
        /// A report without a sensor title is shown as "External", so null here means a boundary or
        /// empty model.
        /// </summary>
        public string SensorTitle
        {
            get
            {
                if (MineralReport != null)
                {
                    return MineralReport.SensorTitle ?? "External";
                }

                if (SpectralReport != null)
                {
                    return SpectralReport.SensorTitle ?? "External";
                }

                return null;
            }
        }

        /// <summary>
        /// The Model lookup is null-conditional, so a wrapped item without a model gives null
        /// instead of throwing.
        /// </summary>
        public string IntervalTitle
        {
            get
            {
                if (MineralReport != null)
                {
                    return MineralReport.Model?.IntervalTitle;
                }

                if (SpectralReport != null)
                {
                    return SpectralReport.Model?.IntervalTitle;
                }

                if (BoundaryItem != null)
                {
                    return BoundaryItem.Model?.IntervalTitle;
                }

                return null;
            }
        }

        public bool Visibile
        {
            set
            {
                // An unchanged value skips the writes and both change events.
                if (Visibile == value)
                    return;

                if (BaseReportViewModel != null)
                {
                    BaseReportViewModel.IsVisible = value;
                }
                if (MineralReport != null)
                {
                    MineralReport.IsVisible = value;
                }
                if (BoundaryItem != null)
                {
                    BoundaryItem.IsVisible = value;
                }
                // ToggleVisibilityCommand is announced as well, so bound controls read it again
                // and get a new command instance.
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(ToggleVisibilityCommand));
            }
            get
            {
                if (MineralReport != null)
                {
                    return MineralReport.IsVisible;
                }

                if (BaseReportViewModel != null)
                {
                    return BaseReportViewModel.IsVisible;
                }

                if (BoundaryItem != null)
                {
                    return BoundaryItem.IsVisible;
                }

                // The empty model has nowhere to store visibility, so it always reads as visible,
                // even after the setter is given false.
                return true;
            }
        }

        /// <summary>
        /// Link state is computed on every read and never cached, so whatever changes the side
        /// panel's selected linkable report must call this on the affected models for bindings to
        /// refresh.
        /// </summary>
        public void NotifyLinkedToSidePanelChanged()
        {
            NotifyPropertyChanged(nameof(IsLinkedToSidePanel));
        }

        public virtual bool IsLinkedToSidePanel
        {
            get
            {
                // If GetCurrent or its ViewModel is null the model reads as unlinked; the
                // comparison is by reference, so another model wrapping the same report does not
                // count.
                var sidePanel = ReportSettingsSidePanelViewModel.GetCurrent();
                if (sidePanel != null)
                {
                    return sidePanel.ViewModel?.SelectedLinkableDepthReport == this;
                }

                return false;
            }
        }

        /// <summary>
        /// Same contract as NotifyLinkedToSidePanelChanged, for the side panel's hovered model.
        /// </summary>
        public void NotifyHoveringOverInSidePanelChanged()
        {
            NotifyPropertyChanged(nameof(IsHoveringOverInSidePanel));
        }

        public virtual bool IsHoveringOverInSidePanel
        {
            get
            {
                var sidePanel = ReportSettingsSidePanelViewModel.GetCurrent();
                if (sidePanel != null)
                {
                    return sidePanel.ViewModel?.HoverOverDepthReportDisplayModel == this;
                }

                return false;
            }
        }

        /// <summary>
        /// True only for spectral and mineral reports; boundary and empty models cannot toggle
        /// visibility.
        /// </summary>
        public bool CanChangeVisiblity => BaseReportViewModel != null;

        /// <summary>
        /// Each read builds a new MvxCommand bound to ToggleVisibilityCommandHandler.
        /// </summary>
        public ICommand ToggleVisibilityCommand
        {
            get
            {
                return new MvxCommand(ToggleVisibilityCommandHandler);
            }
        }

        #endregion

        #region ICustomHoverDropDownItem implementation

        /// <summary>
        /// FileId or BoundaryId may be null, which IsPrivate treats as private; only the empty
        /// model gets the fixed id "None".
        /// </summary>
        public string UniqueId
        {
            get
            {
                if (MineralReport != null)
                {
                    return MineralReport.FileId;
                }

                if (SpectralReport != null)
                {
                    return SpectralReport.FileId;
                }

                if (BoundaryItem != null)
                {
                    return BoundaryItem.BoundaryId;
                }

                return "None";
            }
        }

        /// <summary>
        /// True when the wrapped object has no id, and for the empty model.
        /// </summary>
        public bool IsPrivate
        {
            get
            {
                if (MineralReport != null && MineralReport.FileId != null)
                {
                    return false;
                }

                if (SpectralReport != null && SpectralReport.FileId != null)
                {
                    return false;
                }

                if (BoundaryItem != null && BoundaryItem.BoundaryId != null)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Goes through the Visibile setter, so its change events fire too.
        /// </summary>
        public void ToggleVisibilityCommandHandler()
        {
            Visibile = !Visibile;
        }

        #endregion
    }

    public static class DepthReportDisplayModelExtensions
    {
        /// <summary>
        /// Updates oldItems in place, so observers get single Remove and Insert notifications, and
        /// entries matched by ViewModel keep their old instance instead of the new one.
        /// </summary>
        public static void SynchronizeWith(this ObservableCollection<DepthReportDisplayModel> oldItems, IEnumerable<DepthReportDisplayModel> newItems)
        {
            // First pass drops entries whose ViewModel appears in no new item; i steps back after
            // each removal so the element that slides into slot i is still checked. newItems is
            // enumerated again for every entry.
            for (var i = 0; i < oldItems.Count; i++)
            {
                var item = oldItems.ElementAt(i);
                // Two empty models both have a null ViewModel and therefore match each other.
                if (!newItems.Any(newItem => newItem.ViewModel == item.ViewModel))
                {
                    oldItems.Remove(item);
                    i--;
                }
            }

            // Second pass adds only unmatched new items, each before the first existing entry with
            // a strictly greater Order, or at the end, which keeps the list sorted only if it
            // already was. Example: orders [5, 100, 102] and a new order 101 give index 2, so [5,
            // 100, 101, 102]; a new 100 goes after the existing 100.
            foreach (var newItem in newItems)
            {
                if (!oldItems.Any(oldItem => oldItem.ViewModel == newItem.ViewModel))
                {
                    var item = oldItems.FirstOrDefault(it => it.Order > newItem.Order);
                    if (item == null)
                        oldItems.Add(newItem);
                    else
                    {
                        var itemIndex = oldItems.IndexOf(item);
                        oldItems.Insert(itemIndex, newItem);
                    }
                }
            }
        }
    }
}
