/*
 * Keeps a project's boreholes in two lists for reports: unselected ones in Boreholes and selected
 * ones in VisibleBoreholes, where each selected entry has a 1-based Order. Update fills Boreholes
 * once from the store for the project in the navigation state, and passes ChangeSelection to each
 * model it creates. ChangeSelection moves a model between the lists, renumbers the orders and
 * calls the BoreholeSelected or BoreholeUnselected callback. Once loading has finished, it also
 * dispatches explore or unexplore messages. The class also holds the depth alignment options, and
 * copies the chosen datum zone into the zone-aligned strategy when that strategy is active.
 * Callers get changes through settable Action properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common;
using Mitatix.App.Common.Components.ProjectFinder.Project.Reports.DepthStrategy;
using MvvmCross.Core.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports
{
  public class ProjectReportsBoreholeSelectionViewModel : MvxComponent<AppState>
  {


    #region ## Properties

    private bool _hasBackgroundZones;
    public bool HasBackgroundZones
    {
      get { return _hasBackgroundZones; }
      set
      {
        if (_hasBackgroundZones == value) { return; }
        _hasBackgroundZones = value;
        RaisePropertyChanged(() => HasBackgroundZones);
      }
    }

    public ObservableCollection<BoreholeSelectionModel> VisibleBoreholes { get; } = new ObservableCollection<BoreholeSelectionModel>();
    public ObservableCollection<BoreholeSelectionModel> Boreholes { get; } = new ObservableCollection<BoreholeSelectionModel>();
    public ObservableCollection<BoreholeDepthAlignmentOption> DepthAlignmentOptions { get; } = new ObservableCollection<BoreholeDepthAlignmentOption>();

    private bool _showDatumOptions;
    public bool ShowDatumOptions
    {
      get { return _showDatumOptions; }
      private set
      {
        if (_showDatumOptions == value) { return; }
        _showDatumOptions = value;
        RaisePropertyChanged(() => ShowDatumOptions);
      }
    }

    public ObservableCollection<DatumZone> AvailableDatumZones { get; } = new ObservableCollection<DatumZone>();
    private DatumZone _selectedDatumZone;
    public DatumZone SelectedDatumZone
    {
      get { return _selectedDatumZone; }
      set
      {
        if (Equals(_selectedDatumZone, value)) { return; }
        _selectedDatumZone = value;
        RaisePropertyChanged(() => SelectedDatumZone);

        // The new zone is copied into the strategy, and DepthAlignmentChanged is fired, only while
        // the zone-aligned strategy is selected. With any other strategy the zone is only stored.
        if (SelectedDepthAlignmentOption?.Strategy is ZoneAlignedStrategy strategy)
        {
          strategy.SelectedDatumZone = _selectedDatumZone;
          DepthAlignmentChanged?.Invoke(SelectedDepthAlignmentOption);
        }
      }
    }

    private Action<BoreholeDepthAlignmentOption> _depthAligmentChanged;
    public Action<BoreholeDepthAlignmentOption> DepthAlignmentChanged
    {
      get { return _depthAligmentChanged; }
      set
      {
        if (Equals(_depthAligmentChanged, value)) { return; }
        _depthAligmentChanged = value;
        RaisePropertyChanged(() => DepthAlignmentChanged);
      }
    }

    private Action<BoreholeSelectionModel> _boreholeSelected;
    public Action<BoreholeSelectionModel> BoreholeSelected
    {
      get { return _boreholeSelected; }
      set
      {
        if (Equals(_boreholeSelected, value)) { return; }
        _boreholeSelected = value;
        RaisePropertyChanged(() => BoreholeSelected);
      }
    }

    private Action<BoreholeSelectionModel> _boreholeUnselected;
    public Action<BoreholeSelectionModel> BoreholeUnselected
    {
      get { return _boreholeUnselected; }
      set
      {
        if (Equals(_boreholeUnselected, value)) { return; }
        _boreholeUnselected = value;
        RaisePropertyChanged(() => BoreholeUnselected);
      }
    }

    private Action _boreholeOrderChanged;
    public Action BoreholeOrderChanged
    {
      get { return _boreholeOrderChanged; }
      set
      {
        if (Equals(_boreholeOrderChanged, value)) { return; }
        _boreholeOrderChanged = value;
        RaisePropertyChanged(() => BoreholeOrderChanged);
      }
    }

    private string _filter;
    public string BoreholeFilter
    {
      get { return _filter; }
      set
      {
        // Ordinal comparison means a change in letter case alone counts as a change and fires
        // FilterChanged. Two nulls compare equal, so nothing fires.
        if (string.Equals(_filter, value, StringComparison.Ordinal)) { return; }
        _filter = value;
        RaisePropertyChanged(() => BoreholeFilter);
        // Only the callback is raised here; this class does not narrow either borehole list by the
        // filter itself.
        FilterChanged?.Invoke();
      }
    }

    private Action _filterChanged;
    public Action FilterChanged
    {
      get { return _filterChanged; }
      set
      {
        if (Equals(_filterChanged, value)) { return; }
        _filterChanged = value;
        RaisePropertyChanged(() => FilterChanged);
      }
    }

    #endregion

    #region ## Constructor

    public ProjectReportsBoreholeSelectionViewModel(IStore<AppState> store)
        : base(store)
    {
      DepthAlignmentOptions.Add(new BoreholeDepthAlignmentOption("Same Depth", new DepthAlignedStrategy()));
      // The default is set through the backing field, so no change notification or
      // DepthAlignmentChanged fires during construction. ShowDatumOptions stays false, which
      // matches "Same Depth".
      _selectedDepthAlignmentOption = DepthAlignmentOptions.First();
      DepthAlignmentOptions.Add(new BoreholeDepthAlignmentOption("None - Independent", new IndependentDepthStategy()));
      DepthAlignmentOptions.Add(new BoreholeDepthAlignmentOption("Top of borehole", new BoreholeStartAlignedStategy()));
      DepthAlignmentOptions.Add(new BoreholeDepthAlignmentOption("Borehole Zone", new ZoneAlignedStrategy()));
    }

    private BoreholeDepthAlignmentOption _selectedDepthAlignmentOption;
    public BoreholeDepthAlignmentOption SelectedDepthAlignmentOption
    {
      get { return _selectedDepthAlignmentOption; }
      set
      {
        if (Equals(_selectedDepthAlignmentOption, value)) { return; }
        _selectedDepthAlignmentOption = value;
        RaisePropertyChanged(() => SelectedDepthAlignmentOption);
        // The value must be non-null, because its Strategy is read. The datum options show only
        // for the zone-aligned strategy.
        ShowDatumOptions = _selectedDepthAlignmentOption.Strategy is ZoneAlignedStrategy;
        DepthAlignmentChanged?.Invoke(value);
      }
    }

    private bool _boreholesLoaded;
    private string _projectId;

    protected override void Update(AppState state)
    {
      // Loading runs once, and later state updates are ignored. A missing project id returns
      // before the flag is set, so the next update tries again.
      if (!_boreholesLoaded)
      {
        _projectId = state.NavigationState.ProjectId;
        if (string.IsNullOrEmpty(_projectId)) { return; }
        var project = AppStateSelectors.GetProject(state, _projectId);
        // A null borehole dictionary is treated as an empty list.
        var boreholes = project.Boreholes?.Values.ToList() ?? new List<BoreholeState>();
        if (boreholes.Count > 0)
        {
          foreach (var borehole in boreholes)
          {
            var model = new BoreholeSelectionModel(borehole, ChangeSelection);
            Boreholes.Add(model);
            if (project.ExploreState.SelectedBoreholes.Contains(borehole._id))
            {
              // Any ChangeSelection call made during this loop sees _boreholesLoaded as false, so
              // it dispatches no explore message for boreholes the state already marks as
              // selected.
              model.IsSelected = true;
            }
          }
        }

        // The flag is set even when the project has no boreholes, so an empty project is not
        // loaded again.
        _boreholesLoaded = true;
      }
    }

    #endregion

    #region ## Methods

    public void ChangeSelection(BoreholeSelectionModel model)
    {
      if (model.IsSelected)
      {
        if (!VisibleBoreholes.Contains(model))
        {
          // A newly selected borehole is appended at the end. With two visible, the new one gets
          // Order 3.
          model.Order = VisibleBoreholes.Count + 1;
          VisibleBoreholes.Add(model);
          // Removing it from Boreholes keeps each model in only one of the two lists.
          Boreholes.Remove(model);
          BoreholeSelected?.Invoke(model);
          if (_boreholesLoaded)
          {
            Dispatch(new ExploreReportsForBoreholeMessage(_projectId, model.BoreholeId));
          }
        }
      }
      else
      {
        if (VisibleBoreholes.Contains(model))
        {
          VisibleBoreholes.Remove(model);
          // The remaining boreholes are renumbered by their old order to close the gap. Orders 1,
          // 2, 3 with 2 removed become 1, 2.
          var order = 0;
          foreach (var selectedModel in VisibleBoreholes.OrderBy(x => x.Order))
          {
            order++;
            selectedModel.Order = order;
          }

          // The model goes back at the end of Boreholes, not at its earlier position, and keeps
          // its old Order value.
          Boreholes.Add(model);
          BoreholeUnselected?.Invoke(model);
          if (_boreholesLoaded)
          {
            Dispatch(new UnExploreReportsForBoreholeMessage(_projectId, model.BoreholeId));
          }
        }
      }
    }

    /// <summary>
    /// Each read returns a new command that does nothing.
    /// </summary>
    public ICommand DoneEditing => new MvxCommand(() => { });

    /// <summary>
    /// Places dragged just before onto and renumbers all visible boreholes from 1. For example,
    /// with A1, B2, C3, D4, dragging D onto B gives A1, D2, B3, C4. Dragged gets a new order only
    /// when onto is reached in the loop.
    /// </summary>
    public void ChangeBoreholeOrder(BoreholeSelectionModel dragged, BoreholeSelectionModel onto)
    {
      int order = 1;
      // Sorting and copying first lets the loop walk the old order while the Order values are
      // being rewritten.
      foreach (var model in VisibleBoreholes.OrderBy(x => x.Order).ToList())
      {
        if (model != dragged)
        {
          if (model == onto)
          {
            dragged.Order = order;
            order++;
          }

          model.Order = order;
          order++;
        }
      }
      // Fired once, after all orders have been reassigned.
      BoreholeOrderChanged?.Invoke();
    }

    #endregion
  }
}
