/*
 * Hosts the segment depth editing side panels as a list of collapsible entries. Start loads four
 * panel view models through the MvvmCross loader and wraps each one in a PanelDisplayModel via
 * AddViewModel. AddViewModel points the entry's Delegate back here, so the entry's toggle command
 * lands in ToggleVisibility. IsExpanded, Width and HasCollaped have no backing fields and are
 * recomputed from ActiveViews on every read. Every change to the list or to an entry's expansion
 * must therefore be followed by change notifications for all three. Update does nothing with the
 * app state.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class ModifySegmentsViewModel : MvxComponent<AppState>, IDisposable
    {
        private readonly IMvxViewModelLoader _loader;
        private SelectedSegmentsSidePanelViewModel _selectedSegments;
        private SegmentDepthConfigurationSidePanelViewModel _segmentDepthConfiguration;
        private SegmentUnsavedChangesSidePanelViewModel _unsavedChanges;
        private SegmentWarningErrorSidePanelViewModel _warningError;
        private DateTime _previousLayerDate;
        private DateTime _previousSidePanelDate;
        private PanelDisplayModel _layerInfoPanel;

        /// <summary>
        /// Entries appear in the order of the AddViewModel calls, and views bind to this single
        /// instance.
        /// </summary>
        public ObservableCollection<PanelDisplayModel> ActiveViews { get; } = new ObservableCollection<PanelDisplayModel>();

        public ModifySegmentsViewModel(IStore<AppState> store, IMvxViewModelLoader loader) : base(store)
        {
            _loader = loader;
        }

        public override void Start()
        {
            base.Start();

            // The as-cast leaves a field null if the loader returns another type. AddViewModel
            // then skips that panel, and the ?. guards keep the Title read from throwing.
            _selectedSegments = _loader.LoadViewModel(new MvxViewModelRequest<SelectedSegmentsSidePanelViewModel>(), null) as SelectedSegmentsSidePanelViewModel;
            _segmentDepthConfiguration = _loader.LoadViewModel(new MvxViewModelRequest<SegmentDepthConfigurationSidePanelViewModel>(), null) as SegmentDepthConfigurationSidePanelViewModel;
            _unsavedChanges = _loader.LoadViewModel(new MvxViewModelRequest<SegmentUnsavedChangesSidePanelViewModel>(), null) as SegmentUnsavedChangesSidePanelViewModel;
            _warningError = _loader.LoadViewModel(new MvxViewModelRequest<SegmentWarningErrorSidePanelViewModel>(), null) as SegmentWarningErrorSidePanelViewModel;

            // The order of these calls sets the display order: depth configuration, selected
            // segments, warnings and errors, then unsaved changes.
            AddViewModel(_segmentDepthConfiguration, _segmentDepthConfiguration?.Title);
            AddViewModel(_selectedSegments, _selectedSegments?.Title);
            AddViewModel(_warningError, _warningError?.Title);
            AddViewModel(_unsavedChanges, _unsavedChanges?.Title);
            RaiseAllPropertiesChanged();
        }

        protected override void Update(AppState appState)
        {
        }
        
        public bool IsExpanded => ActiveViews.Any(x => x.IsExpanded);
        /// <summary>
        /// With four entries all collapsed, Width is 30, and expanding any one of them makes it
        /// 450. An empty list also gives 30.
        /// </summary>
        public int Width
        {
            get
            {
                if (!IsExpanded)
                    return 30;
                
                return 450;
            }
        }
        public bool HasCollaped => ActiveViews.Any(x => !x.IsExpanded);

        public void ToggleVisibility(PanelDisplayModel viewModel)
        {
            viewModel.IsExpanded = !viewModel.IsExpanded;
            // The store receives the panel title and its new state, so the expansion is recorded
            // outside this view model.
            Dispatch(new SidePanelExpandChange(viewModel.Title, viewModel.IsExpanded));
            RaisePropertyChanged(() => HasCollaped);
            RaisePropertyChanged(() => Width);
            RaisePropertyChanged(() => IsExpanded);
        }

        /// <summary>
        /// Returns the new entry, or returns null and changes nothing when viewModel is null. New
        /// entries start expanded, so after the first successful add Width becomes 450.
        /// </summary>
        public PanelDisplayModel AddViewModel(object viewModel, string title)
        {
            if (viewModel == null)
                return null;

            var newViewModel = new PanelDisplayModel
            {
                Title = title,
                ViewModel = viewModel,
                Delegate = this
            };

            ActiveViews.Add(newViewModel);
            RaisePropertyChanged(() => HasCollaped);
            RaisePropertyChanged(() => Width);
            RaisePropertyChanged(() => IsExpanded);

            
            // Only panels that implement IPausable are passed to AddChild. RemoveViewModel
            // reverses this with RemoveChild.
            var pausableObject = viewModel as Common.ViewModels.IPausable;
            if (pausableObject != null)
                AddChild(pausableObject);

            return newViewModel;
        }

        public void RemoveViewModel(object toRemove)
        {
            // Entries are matched by reference on the wrapped view model. Only the first match is
            // removed, and an unknown object is ignored.
            var viewModelToRemove = ActiveViews.FirstOrDefault(x => x.ViewModel == toRemove);

            if (viewModelToRemove == null)
                return;

            var pausableObject = viewModelToRemove.ViewModel as Common.ViewModels.IPausable;
            if (pausableObject != null)
                RemoveChild(pausableObject);

            ActiveViews.Remove(viewModelToRemove);
        }

        public void Dispose()
        {
        }
    }
}
