/*
 * A selectable list entry that wraps a DepthSeries for binding. Assigning Series moves the series'
 * single VisibilityDidChange slot to this entry, which re-raises IsVisible and VisibilityTooltip.
 * Selected and Series both re-raise the derived CanOpen and CanToggleVisibility. ChangeVisibility
 * flips the series' Visible flag and then runs PostChangeVisibility.
 */
using System;
using IXTADOR.Shared.Services.Report;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class SelectableSeries : MvxNotifyPropertyChanged
    {
        private bool _selected;
        private DepthSeries _series;

        /// <summary>
        /// Ranks an untouched entry above edited ones. For example, OriginalName "GR", Name "GR"
        /// and a blank Description give 1, while a renamed entry or one with a description gives 0.
        /// </summary>
        public int Order => (OriginalName == Name) && string.IsNullOrWhiteSpace(Description) ? 1 : 0;

        /// <summary>
        /// These plain auto-properties raise no notification, so a bound Order does not refresh
        /// when they change later.
        /// </summary>
        public string OriginalName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool CanToggleVisibility => Series != null && !Selected;
        public bool CanOpen => Series != null && !Selected && OpenSeriesEnabled;
        public bool OpenSeriesEnabled { get; set; } = true;
        public bool IsVisible => Series?.Visible ?? false;
        public string VisibilityTooltip => IsVisible ? "Hide this series" : "Show this series";
        public Action PostChangeVisibility { get; set; }

        public bool Selected
        {
            get => _selected;
            set
            {
                // There is no equality check, so setting the same value still raises all three
                // notifications.
                _selected = value;
                RaisePropertyChanged(() => CanOpen);
                RaisePropertyChanged(() => Selected);
                RaisePropertyChanged(() => CanToggleVisibility);
            }
        }

        public DepthSeries Series
        {
            get => _series;
            set
            {
                // Detaching the old series stops it from raising notifications for this entry.
                // Because the slot is assigned rather than added to, any other handler on the
                // series is replaced.
                if (_series != null)
                    _series.VisibilityDidChange = null;
                _series = value;
                if (_series != null)
                {
                    _series.VisibilityDidChange = () =>
                    {
                        RaisePropertyChanged(() => IsVisible);
                        RaisePropertyChanged(() => VisibilityTooltip);
                    };
                }

                RaisePropertyChanged(() => CanOpen);
                RaisePropertyChanged(() => Series);
                RaisePropertyChanged(() => CanToggleVisibility);
            }
        }
        public IMvxCommand OpenNewReport { get; set; }

        public IMvxCommand ChangeVisibility
        {
            get
            {
                // Each read of the property creates a new command instance.
                return new MvxCommand(() =>
                {
                    // With no series attached, the command does nothing and skips
                    // PostChangeVisibility.
                    if (_series == null)
                        return;

                    _series.Visible = !_series.Visible;
                    PostChangeVisibility?.Invoke();
                });
            }
        }
    }
}
