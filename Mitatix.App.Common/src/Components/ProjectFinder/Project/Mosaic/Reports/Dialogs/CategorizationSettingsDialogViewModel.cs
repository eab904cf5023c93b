/*
 * Edits how one depth series is split into coloured value categories, shown as slider items, and
 * writes the result back to that series. A parent calls InitFromParent with project, borehole,
 * report view model and series, which also fetches a mineral colour resolver for the project.
 * Initialize runs from every store Update but does its work only once, after a series is present:
 * it picks the palette saved on the series, or the default, and builds the slider items. The items
 * come from the series' saved categories or from generated defaults, are built in percent or
 * absolute mode, and take their base colours from the palette by position. Applying stores new
 * settings on the series and calls ApplyCallback, creating a boundary report applies first and
 * then opens a wizard, and cancel just closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.Settings;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.BoundaryReportCreatorWizard;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using JetBrains.Annotations;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs
{
    /// <summary>
    /// Bound to the app store through MvxComponent, so Update runs on store changes and re-attempts
    /// initialization until a series has been supplied.
    /// </summary>
    public class CategorizationSettingsDialogViewModel : MvxComponent<AppState>
    {
        private readonly IMvxViewModelLoader _loader;

        /// <summary>
        /// Created up front so CreatorWizardContext is never null when the boundary wizard is
        /// opened; its Boundaries are overwritten each time before it is handed on.
        /// </summary>
        private BoundaryReportCreatorWizardContext _creatorWizardContext = new BoundaryReportCreatorWizardContext();

        /// <summary>
        /// Starts at 10, the same bucket count CreateCategories uses when the series has no saved
        /// categories.
        /// </summary>
        private int _bucketCount = 10;

        /// <summary>
        /// Initialize matches the series' saved palette against these entries by Title.
        /// </summary>
        private readonly List<ColorPaletteDisplayModel> _colorPalettes = ColorPaletteDisplayModel.ColorPalettes;
        private readonly Mitatix.App.Common.General.Factories.IMineralColorResolverFactory _mineralColorResolverFactory;
        [CanBeNull]
        private Action<CategorizationSettings> _applyCallback;

        [CanBeNull]
        private IMineralColorResolver _mineralColorResolver;

        [CanBeNull]
        private string _clientId;

        [CanBeNull]
        private string _projectId;

        [CanBeNull]
        private string _boreholeId;

        [CanBeNull]
        private ColorPaletteDisplayModel _selectedColorPalette;

        private bool _absoluteRangeEnabled;

        [CanBeNull]
        private ObservableCollection<MultiSliderItem> _editableItems;

        /// <summary>
        /// Set only once Initialize has seen a non-null DepthSeries; later calls then return early,
        /// so the frequent Update-driven calls never rebuild the items and discard the user's
        /// edits.
        /// </summary>
        private volatile bool _initialized;

        /// <summary>
        /// InitFromParent sets this and _depthSeries from the same argument; ApplyChanges writes
        /// the new settings through this field while everything else reads DepthSeries.
        /// </summary>
        [CanBeNull]
        private DepthSeries _actualDepthSeries;

        [CanBeNull]
        private DepthSeries _depthSeries;

        [CanBeNull]
        private BaseReportViewModel _viewModel;

        [CanBeNull]
        public Action<CategorizationSettings> ApplyCallback
        {
            get
            {
                return _applyCallback;
            }

            // Notifies the command properties as well, so bindings re-read them and get fresh
            // command instances.
            set
            {
                if (Equals(_applyCallback, value))
                {
                    return;
                }

                _applyCallback = value;
                RaisePropertyChanged(() => ApplyChangesCommand);
                RaisePropertyChanged(() => CreateBoundaryReportCommand);
                RaisePropertyChanged(() => ApplyCallback);
            }
        }

        /// <summary>
        /// Each read builds a new command; raising a change for a command's name makes bindings
        /// fetch a new instance.
        /// </summary>
        public ICommand ApplyChangesCommand => new MvxCommand(ApplyChangesCommandHandler);

        public ICommand CancelCommand => new MvxCommand(CancelCommandHandler);

        public ICommand CreateBoundaryReportCommand => new MvxCommand(CreateBoundaryReportCommandHandler);

        public ICommand ItemsSourceUpdateCommand => new MvxCommand<IList<MultiSliderItem>>(ItemsSourceUpdateCommandHandler);

        [CanBeNull]
        public IMineralColorResolver MineralColorResolver
        {
            get
            {
                return _mineralColorResolver;
            }

            private set
            {
                if (Equals(_mineralColorResolver, value))
                {
                    return;
                }

                _mineralColorResolver = value;
                RaisePropertyChanged(() => Minerals);
                RaisePropertyChanged(() => Lithologies);
                RaisePropertyChanged(() => ApplyBucketResetCommand);
                RaisePropertyChanged(() => MineralColorResolver);
            }
        }

        [CanBeNull]
        public string ClientId
        {
            get
            {
                return _clientId;
            }

            // Compared case-insensitively, so a value differing only in letter case is ignored and
            // raises no notification.
            private set
            {
                if (string.Equals(_clientId, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _clientId = value;
                RaisePropertyChanged(() => ClientId);
            }
        }

        [CanBeNull]
        public string ProjectId
        {
            get
            {
                return _projectId;
            }

            private set
            {
                if (string.Equals(_projectId, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _projectId = value;
                RaisePropertyChanged(() => CreateBoundaryReportCommand);
                RaisePropertyChanged(() => ProjectId);
            }
        }

        [CanBeNull]
        public string BoreholeId
        {
            get
            {
                return _boreholeId;
            }

            private set
            {
                if (string.Equals(_boreholeId, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _boreholeId = value;
                RaisePropertyChanged(() => CreateBoundaryReportCommand);
                RaisePropertyChanged(() => BoreholeId);
            }
        }

        /// <summary>
        /// Only stores dependencies; the dialog has no series, ids or resolver until InitFromParent
        /// is called.
        /// </summary>
        public CategorizationSettingsDialogViewModel(Mitatix.App.Common.Redux.IStore<AppState> store, IMvxViewModelLoader loader, Mitatix.App.Common.General.Factories.IMineralColorResolverFactory mineralColorResolverFactory)
            : base(store)
        {
            _loader = loader;
            _mineralColorResolverFactory = mineralColorResolverFactory;
        }

        public List<ColorPaletteDisplayModel> ColorPalettes => _colorPalettes;

        public ColorPaletteDisplayModel SelectedColorPalette
        {
            get
            {
                return _selectedColorPalette;
            }

            // Changing the palette recolours the current items so the sliders match it
            // immediately.
            set
            {
                if (Equals(_selectedColorPalette, value))
                {
                    return;
                }

                _selectedColorPalette = value;
                RaisePropertyChanged(() => ApplyChangesCommand);
                RaisePropertyChanged(() => CreateBoundaryReportCommand);
                RaisePropertyChanged(() => ItemsSourceUpdateCommand);
                RaisePropertyChanged(nameof(ApplyBucketResetCommand));
                RaisePropertyChanged(() => SelectedColorPalette);
                RaisePropertyChanged(() => SelectedColorPalette);

                // Recolouring succeeds only when both the items and the palette are non-null; the
                // items are then copied by reference into a new collection so the EditableItems
                // setter sees a different object and notifies.
                if (UpdateEditableItemsColors(EditableItems, _selectedColorPalette))
                {
                    // Just the items update doesn't seem to call update correctly.
                    var newCollection = new ObservableCollection<MultiSliderItem>(_editableItems);
                    EditableItems = newCollection;
                }
            }
        }

        public bool AbsoluteRangeEnabled
        {
            get
            {
                return _absoluteRangeEnabled;
            }

            set
            {
                if (_absoluteRangeEnabled == value)
                {
                    return;
                }

                _absoluteRangeEnabled = value;
                RaisePropertyChanged(() => AbsoluteRangeEnabled);
            }
        }

        [CanBeNull]
        public ObservableCollection<MultiSliderItem> EditableItems
        {
            get
            {
                return _editableItems;
            }

            set
            {
                if (Equals(_editableItems, value))
                {
                    return;
                }

                _editableItems = value;
                RaisePropertyChanged(() => ApplyChangesCommand);
                RaisePropertyChanged(() => CreateBoundaryReportCommand);
                RaisePropertyChanged(() => EditableItems);
                RaisePropertyChanged(() => EditableItems);
            }
        }

        /// <summary>
        /// Returns a completed task, without running the base initialization, while already
        /// initialized or while no series is set, which is the case before InitFromParent; the flag
        /// is set before building so later calls skip the work.
        /// </summary>
        public override Task Initialize()
        {
            if (_initialized)
            {
                return Task.FromResult(true);
            }

            var depthSeries = DepthSeries;

            if (depthSeries == null)
            {
                return Task.FromResult(true);
            }

            _initialized = true;

            // If no palette title matches the saved one, for example a palette no longer in the
            // list, the default palette is used.
            SelectedColorPalette =
                ColorPalettes.FirstOrDefault(x => x.Title == depthSeries.CategorizationSettings.SelectedColorPalette)
                ?? CategorizationSettings.DefaultColorPalette;

            EditableItems = CreateCategorizationEditableItems(depthSeries, SelectedColorPalette, MineralColorResolver);
            return base.Initialize();
        }

        /// <summary>
        /// Receives the view's current slider list, recolours it by position from the selected
        /// palette and republishes it as a new collection; with no palette selected nothing
        /// changes.
        /// </summary>
        private void ItemsSourceUpdateCommandHandler(IList<MultiSliderItem> obj)
        {
            if (UpdateEditableItemsColors(obj, SelectedColorPalette))
            {
                EditableItems = new ObservableCollection<MultiSliderItem>(obj);
            }
        }

        private void ApplyChangesCommandHandler()
        {
            ApplyChanges();
            Close(this);
        }

        /// <summary>
        /// Settings are keyed by the series' UniqueId; they are assigned to the original series
        /// before the callback runs, so the series already carries them when the callback is
        /// invoked.
        /// </summary>
        private void ApplyChanges()
        {
            var updated = ToCategorizationSettings(DepthSeries.UniqueId, EditableItems, SelectedColorPalette);
            _actualDepthSeries.CategorizationSettings = updated;
            ApplyCallback?.Invoke(updated);
        }

        public BoundaryReportCreatorWizardContext CreatorWizardContext
        {
            get
            {
                return _creatorWizardContext;
			}

            private set
            {
                if (Equals(_creatorWizardContext, value))
                {
                    return;
                }

                _creatorWizardContext = value;
                RaisePropertyChanged(() => CreateBoundaryReportCommand);
                RaisePropertyChanged(() => CreatorWizardContext);
            }
        }

        /// <summary>
        /// Applies the current edits first, so the series holds them before the wizard starts, then
        /// loads the wizard view model with the project and borehole ids as request parameters.
        /// </summary>
        private void CreateBoundaryReportCommandHandler()
        {
            ApplyChanges();
            var dialogVm =
                _loader.LoadViewModel(
                    new MvxViewModelRequest<BoundaryReportCreatorWizardDialogViewModel>(
                        new MvxBundle(new Dictionary<string, string>
                        {
                            { "projectId", ProjectId },
                            { "boreholeId", BoreholeId }
                        }), null), null) as BoundaryReportCreatorWizardDialogViewModel;

            // Both the construction and the boundaries are derived from the current items and
            // palette, so they reflect what the user sees on the sliders.
            var construction = RangeHeatmapReportConstruction.GetConstruction(ViewModel, DepthSeries, EditableItems, SelectedColorPalette);

            CreatorWizardContext.Boundaries = RangeHeatmapReportConstruction.GetBoundaries(DepthSeries, EditableItems, SelectedColorPalette);

            dialogVm.InitFromParent(CreatorWizardContext, construction);

            // Finishing the wizard also closes this dialog; cancelling it leaves this dialog open
            // for more edits.
            dialogVm.OnDone += result =>
                               {
                                   Close(this);
                               };
            dialogVm.OnCancel += () =>
                                 {
                                 };

            ShowDialog(dialogVm);
        }

        private void CancelCommandHandler()
        {
            Close(this);
        }

        [CanBeNull]
        public DepthSeries DepthSeries
        {
            get
            {
                return _depthSeries;
            }

            private set
            {
                if (Equals(_depthSeries, value))
                {
                    return;
                }

                _depthSeries = value;
                RaisePropertyChanged(() => ApplyChangesCommand);
                RaisePropertyChanged(() => CreateBoundaryReportCommand);
                RaisePropertyChanged(nameof(ApplyBucketResetCommand));
                RaisePropertyChanged(() => DepthSeries);
                RaisePropertyChanged(() => DepthSeries);
            }
        }

        [CanBeNull]
        public BaseReportViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }

            private set
            {
                if (Equals(_viewModel, value))
                {
                    return;
                }

                _viewModel = value;
                RaisePropertyChanged(() => CreateBoundaryReportCommand);
                RaisePropertyChanged(() => ViewModel);
            }
        }

        [NotNull]
        [ItemNotNull]
        private static ObservableCollection<MultiSliderItem> CreateCategorizationEditableItems([NotNull] DepthSeries depthSeries, [NotNull] ColorPaletteDisplayModel selectedColorPalette, [NotNull] IMineralColorResolver colorResolver)
        {
            var collection = CreateCategories(depthSeries, colorResolver);
            UpdateEditableItemsColors(collection, selectedColorPalette);
            return collection;
        }

        /// <summary>
        /// Initialize is retried on every state change because the series may only arrive after the
        /// component is first updated; the absolute range flag mirrors the app settings.
        /// </summary>
        protected override void Update(AppState state)
        {
            Initialize();

            AbsoluteRangeEnabled = state.SettingsState.AbsoluteRangeEnabled;

            AppStateSelectors.GetProject(state, ProjectId);
        }

        /// <summary>
        /// Categories come from the slider items and the palette is stored by its Title, which
        /// Initialize later matches against ColorPalettes.
        /// </summary>
        [NotNull]
        private static CategorizationSettings ToCategorizationSettings(string uniqueId, ObservableCollection<MultiSliderItem> editableItems, ColorPaletteDisplayModel selectedColorPalette)
        {
            return new CategorizationSettings(uniqueId)
                   {
                       Categories = editableItems.ToCategorizationItem(),
                       SelectedColorPalette = selectedColorPalette.Title
                   };
        }

        [NotNull]
        [ItemNotNull]
        private static ObservableCollection<MultiSliderItem> CreateCategories(DepthSeries series, IMineralColorResolver colorResolver)
        {
            var _absoluteRange = series.CalculateAbsoluteRange();

            var items = series.CategorizationSettings.Categories ?? series.CategorizationSettings.CreateDefaultCategories(_absoluteRange, 10);

            var categorizationMode = items.FirstOrDefault()?.Mode ?? CategorizationMode.Percent;

            switch (categorizationMode)
            {
                case CategorizationMode.Percent:
                    return CreatePercentageCategories(_absoluteRange, items, colorResolver);

                case CategorizationMode.Absolute:
                    return CreateAbsoluteCategories(items, colorResolver);
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies stored From and To values as they are; Title is kept only for custom titles, so
        /// other items get null and the slider shows its own label.
        /// </summary>
        private static ObservableCollection<MultiSliderItem> CreateAbsoluteCategories(IList<CategorizationItem> categories, IMineralColorResolver colorResolver)
        {
            var collection = new ObservableCollection<MultiSliderItem>();

            foreach (var item in categories)
            {
                // The custom colour's Title property, when present, seeds both the lithology and
                // mineral search text for the item.
                var title = item.CustomColour?.GetPropertyValue<string>("Title");

                var multiSliderItem = new MultiSliderItem
                                      {
                                          BaseColour = item.BaseColour,
                                          CustomColour = item.CustomColour,
                                          From = item.From,
                                          To = item.To,
                                          Title = item.HasCustomTitle ? item.Title : null,
                                          FromPercent = item.FromPercent,
                                          ToPercent = item.ToPercent,
                                          Mode = item.Mode,
                                          SelectedTab = item.CustomColourSource,
                                          RecommendedLithologySearchText = title,
                                          RecommendedMineralSearchText = title,
                                          MineralColorResolver = colorResolver
                                      };

                collection.Add(multiSliderItem);
            }

            return collection;
        }

        /// <summary>
        /// Rebuilds absolute bounds by chaining: each item starts where the previous one ended, and
        /// its width is its percent span times the full range. Example: range 20 to 120 (span 100)
        /// with items 0 to 0.25 and 0.25 to 1 gives 20 to 45 and 45 to 120. A gap or overlap in the
        /// stored percents is not carried over, because only each item's width is used.
        /// </summary>
        private static ObservableCollection<MultiSliderItem> CreatePercentageCategories(SeriesRange range, IList<CategorizationItem> categories, IMineralColorResolver colorResolver)
        {
            var absoluteRangeMax = range.To;
            var absoluteRangeMin = range.From;
            var absoluteRange = absoluteRangeMax - absoluteRangeMin;
            var previousEnd = absoluteRangeMin;

            var collection = new ObservableCollection<MultiSliderItem>();
            foreach (var item in categories)
            {
                var title = item.CustomColour?.GetPropertyValue<string>("Title");
                var multiSliderItem = new MultiSliderItem
                                      {
                                          BaseColour = item.BaseColour,
                                          CustomColour = item.CustomColour,
                                          From = previousEnd,
                                          To = previousEnd + (item.ToPercent - item.FromPercent) * absoluteRange,
                                          Title = item.HasCustomTitle ? item.Title : null,
                                          FromPercent = item.FromPercent,
                                          ToPercent = item.ToPercent,
                                          Mode = item.Mode,
                                          SelectedTab = item.CustomColourSource,
                                          RecommendedLithologySearchText = title,
                                          RecommendedMineralSearchText = title,
                                          MineralColorResolver = colorResolver
                                      };

                // The next item starts exactly at this item's end, so the items cover a contiguous
                // run from the range minimum.
                previousEnd = multiSliderItem.To;

                collection.Add(multiSliderItem);
            }

            return collection;
        }

        /// <summary>
        /// Asks the palette for exactly as many colours as there are items and assigns them by
        /// index, overwriting each BaseColour; custom colours are left alone. Returns false and
        /// changes nothing when either argument is null; an empty list yields no colours and
        /// returns true.
        /// </summary>
        public static bool UpdateEditableItemsColors(IList<MultiSliderItem> editableItems, ColorPaletteDisplayModel selectedColorPalette)
        {
            if (editableItems != null && selectedColorPalette != null)
            {
                var colours = editableItems.Count.ColoursFromRange(selectedColorPalette.ColorPalette).ToList();

                for (var i = 0; i < editableItems.Count; i++)
                {
                    editableItems[i].BaseColour = colours[i];
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Must run before Initialize can do anything, since DepthSeries stays null until then; the
        /// colour resolver is fetched for the given project id.
        /// </summary>
        internal void InitFromParent(string projectId, string boreholeId, BaseReportViewModel viewModel, DepthSeries depthSeries)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            ViewModel = viewModel;
            _actualDepthSeries = depthSeries;
            DepthSeries = depthSeries;
            MineralColorResolver = _mineralColorResolverFactory.GetResolver(projectId);
        }

        /// <summary>
        /// Null while no resolver has been set, that is before InitFromParent.
        /// </summary>
        public IEnumerable<IMineralColour> Minerals => MineralColorResolver?.GetMinerals();

        /// <summary>
        /// Like Minerals, this is null until InitFromParent sets the resolver; a new resolver
        /// raises change notifications for both lists.
        /// </summary>
        public IEnumerable<ICoreLogItem> Lithologies => MineralColorResolver?.GetCoreLogItems();

        /// <summary>
        /// Used only by ApplyBucketResetCommand; changing it does not touch the current items until
        /// that command runs.
        /// </summary>
        public int BucketCount
        {
            get
            {
                return _bucketCount;
            }

            set
            {
                if (_bucketCount == value) { return; }
                _bucketCount = value;
                RaisePropertyChanged(nameof(ApplyBucketResetCommand));
                RaisePropertyChanged(() => BucketCount);
            }
        }

        public ICommand ApplyBucketResetCommand => new MvxCommand(ApplyBucketResetCommandHandler);

        /// <summary>
        /// Throws away the current items, including any custom colours and titles, and replaces
        /// them with BucketCount default categories coloured from the selected palette.
        /// </summary>
        private void ApplyBucketResetCommandHandler()
        {
            var resetCategories = ResetCategoriesWithNumberOfBuckets(DepthSeries, MineralColorResolver, BucketCount);
            UpdateEditableItemsColors(resetCategories, SelectedColorPalette);
            EditableItems = resetCategories;
        }

        /// <summary>
        /// Differs from CreateCategories only in ignoring saved categories and using the requested
        /// bucket count; the same mode rules apply, including the throw for an unknown mode.
        /// </summary>
        private static ObservableCollection<MultiSliderItem> ResetCategoriesWithNumberOfBuckets([NotNull] DepthSeries series, IMineralColorResolver colorResolver, int numberOfBuckets)
        {
            var _absoluteRange = series.CalculateAbsoluteRange();

            var items = series.CategorizationSettings.CreateDefaultCategories(_absoluteRange, numberOfBuckets);

            var categorizationMode = items.FirstOrDefault()?.Mode ?? CategorizationMode.Percent;

            switch (categorizationMode)
            {
                case CategorizationMode.Percent:
                    return CreatePercentageCategories(_absoluteRange, items, colorResolver);

                case CategorizationMode.Absolute:
                    return CreateAbsoluteCategories(items, colorResolver);
            }

            throw new NotImplementedException();
        }
    }
}
