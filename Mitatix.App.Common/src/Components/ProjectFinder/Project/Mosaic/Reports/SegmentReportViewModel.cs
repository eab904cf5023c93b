/*
 * Drives one depth-aligned report of borehole segments, plotting either core loss/gain or
 * Z-scores, and keeps it in step with the shared application store. The constructor builds the two
 * selectable series and four pixel modes. One of Init, ManualInit or InitWithData copies identity
 * fields in. After that, Update runs on store changes: it applies the series saved in the selected
 * workspace, picks up an open-series callback, requests segment depth data, mirrors settings-panel
 * and selected-depth state, and recomputes the plotted X range. A separate depth-window API
 * (ChangeDepthLimits, ChangeVisibleDepth, PanBy, ZoomRatio) is driven by the surrounding borehole
 * container. User choices go back to the store as dispatched messages keyed by InstanceId.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Report.SegmentReport;
using IXTADOR.Shared.Services.Report.Settings;
using IXTADOR.Shared.Services.Workspace;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Models;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.SidePanels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
	/// <summary>
	/// Each instance is identified by InstanceId, a fresh GUID from the constructor. Dispatched
	/// messages and workspace graph lookups use it to tell this report apart from others on the
	/// same borehole.
	/// </summary>
	public class SegmentReportViewModel :
		MvxComponent<AppState>,
		IGraphItem,
		IBoreholeItem,
		IBoreholeDepthItem,
		IBoreholeItemStartup,
		IDisposable
	{
		List<BoreholeReportModel> _intervals;
		ReportInterval _selectedInterval;
		IBoreholeItemDelegate _delegate;
		readonly ISegmentReadModel _segmentReadModel;
		readonly IStore<AppState> _store;
		string _instanceId;
		string _title;
		string _sensor;
		string _reportName;
		string _reportDescription;
		bool _isSettingsOpen;
		bool _showTooltip;
		Action<string> _openSeriesCallback;
		ReportRange _seriesAbsoluteRange;
		SelectableSegmentReportDisplayModel _selectedSeries;
		SegmentReportDisplayModel _displayModel;
		SelectablePixelMode _selectedPixelMode;
		double _hoverDepth;
		double _visibleStartDepth;
		double _visibleEndDepth;
		double _minDepth;
		double _maxDepth;
		double _endDepth;
		double _startDepth;
		bool _hasLegend;
		bool _showLegendOverride;
		bool _useUniqueColours;
		double _selectedDepth;
		double _minXValue;
		/// <summary>
		/// Starts at 1 so the X range before any data is 0 to 1, the same range UpdateXRange resets
		/// to when there is no series or no segment.
		/// </summary>
		double _maxXValue = 1;
		BoreholeReportModel _model;
		Action<bool> _updateColoursAction;
		string _fileId;
		IFileKey _fileKey;
		IReportRetrievalRequest _retrievalRequest;
		string _projectId;
		string _boreholeId;
		MineralLegendHolder _legendHolder = new MineralLegendHolder();
		ReportRange _depthRange;
		ReportRange _visibleRange;
		/// <summary>
		/// Raw report data handed to InitWithData; it is kept here as given.
		/// </summary>
		string _setData;
		/// <summary>
		/// Guards Initialize so ProjectId is taken from navigation state at most once.
		/// </summary>
		bool _initialized;
		bool _isLoading;
		bool _userCanExportReport;
		bool _hasResults;
		string _errorMessage;
		bool _didResize;
		bool _allowExport;
		bool _isImportedReport;
		int _displayOrder;
		string _seriesToSelect;
		int _width = 280;
		int _leftMargin;
		/// <summary>
		/// Both zoom depths start at -1. With both at -1, the test in ChangeVisibleDepth is false
		/// for any positive span, so the global value stays -1 until _smallestZoomDepth changes.
		/// </summary>
		double _globalSmallestZoomDepth = -1;
		double _smallestZoomDepth = -1;
		/// <summary>
		/// Cleared at the start of ChangeVisibleDepth and set back at its end, so it is false only
		/// while that method applies a window change.
		/// </summary>
		bool _isUserVisibilityChange = true;
		ObservableCollection<ReportGraphTypeModel> _graphTypes;
		ReportGraphTypeModel _selectedGraphType;
		bool _isVisible = true;
		bool _showRangeHeatmap;
		bool _normalizeReport;
		bool _overrideGraphColours;
		bool _fillReport;
		bool _heatmap;

		/// <summary>
		/// The store is passed to the base component and also kept in _store, so RetryCommand can
		/// read the current state on demand. Setting ShowTooltip and IsImportedReport through their
		/// setters raises change notifications straight away.
		/// </summary>
		public SegmentReportViewModel(
			 IStore<AppState> store,
			ISegmentReadModel segmentReadModel)
			: base(store)
		{
			_segmentReadModel = segmentReadModel;
			_store = store;
			InstanceId = Guid.NewGuid().ToString();
			ShowTooltip = true;
			IsImportedReport = true;

			// The two entries map one-to-one to SegmentReportDisplayType values, and Core
			// Loss/Gain starts selected. Update matches these Name values against the series name
			// stored in the workspace.
			var segments = new ObservableCollection<SelectableSegmentReportDisplayModel>
						   {
							   new SelectableSegmentReportDisplayModel
							   {
								   // OpenNewReport reads OpenSeriesCallback when the command runs,
								   // so a callback assigned later is still used.
								   // OpenSeriesEnabled, by contrast, is evaluated here while the
								   // callback is null, and stays false until the
								   // OpenSeriesCallback setter refreshes it.
								   Series =
									   new SegmentDepthSeries(
										   "Core Loss/Gain",
										   SegmentReportDisplayType.
											   CoreLossGain),
								   IsSelected = true,
								   OpenNewReport =
									   new MvxCommand(
										   () => OpenSeriesCallback?
											   .Invoke(
												   SegmentReportDisplayType.
													   CoreLossGain
													   .ToString())),
								   OpenSeriesEnabled =
									   OpenSeriesCallback != null
							   },
							   new SelectableSegmentReportDisplayModel
							   {
								   Series =
									   new SegmentDepthSeries(
										   "Z-Score",
										   SegmentReportDisplayType
											   .ZScore),
								   IsSelected = false,
								   OpenNewReport =
									   new MvxCommand(
										   () => OpenSeriesCallback?
											   .Invoke(
												   SegmentReportDisplayType
													   .ZScore
													   .ToString())),
								   OpenSeriesEnabled =
									   OpenSeriesCallback != null
							   }
						   };
			// AllSeries is get-only, so this collection object stays the same for the whole
			// lifetime of the instance.
			AllSeries = segments;
			// Going through the SelectedSeries setter marks Core Loss/Gain selected. It also
			// dispatches ChangeSelectedSeriesForReportMessage during construction. DisplayModel is
			// still null here, so no X range is computed.
			SelectedSeries = AllSeries.FirstOrDefault(x => x.IsSelected);

			// CanUse decides per display model whether a mode applies. BoreholeAverage and
			// ProjectCaptured always apply. BoreholeCaptured applies only when the model has a
			// BoreholePixelSize. ProjectAverage never applies.
			AllPixelModes =
				new List<SelectablePixelMode>
				{
					new SelectablePixelMode
					{
						Name = PixelMode.BoreholeAverage.GetName(),
						PixelMode = PixelMode.BoreholeAverage,
						Description =
							PixelMode.BoreholeAverage.GetDescription(),
						CanUse =
							displayModel => true
					},
					new SelectablePixelMode
					{
						Name =
							PixelMode.BoreholeCaptured.GetName(),
						PixelMode =
							PixelMode.BoreholeCaptured,
						Description =
							PixelMode.BoreholeCaptured.GetDescription(),
						CanUse =
							displayModel =>
								displayModel
									.BoreholePixelSize
									.HasValue
					},
					new SelectablePixelMode
					{
						Name =
							PixelMode.ProjectAverage.GetName(),
						PixelMode =
							PixelMode.ProjectAverage,
						Description =
							PixelMode.ProjectAverage.GetDescription(),
						CanUse =
							displayModel => false
					},
					new SelectablePixelMode
					{
						Name =
							PixelMode.ProjectCaptured.GetName(),
						PixelMode =
							PixelMode.ProjectCaptured,
						Description =
							PixelMode.ProjectCaptured.GetDescription(),
						CanUse =
							displayModel => true
					}
				};
		}

		public List<BoreholeReportModel> Intervals
		{
			get => _intervals;
			set
			{
				if (Equals(_intervals, value))
				{
					return;
				}

				_intervals = value;
				RaisePropertyChanged(() => Intervals);
			}
		}

		public ReportInterval SelectedInterval
		{
			get => _selectedInterval;
			set
			{
				if (Equals(_selectedInterval, value))
				{
					return;
				}

				_selectedInterval = value;
				RaisePropertyChanged(() => SelectedInterval);
			}
		}

		public IBoreholeItemDelegate Delegate
		{
			get => _delegate;

			set
			{
				if (Equals(_delegate, value))
				{
					return;
				}

				_delegate = value;
				RaisePropertyChanged(() => Delegate);
			}
		}

		public string InstanceId
		{
			get => _instanceId;
			set
			{
				if (string.Equals(
					_instanceId,
					value,
					StringComparison
						.Ordinal))
				{
					return;
				}

				_instanceId = value;
				RaisePropertyChanged(() => InstanceId);
			}
		}

		public string Title
		{
			get => _title;
			set
			{
				if (string.Equals(
					_title,
					value,
					StringComparison
						.Ordinal))
				{
					return;
				}

				_title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		public string Sensor
		{
			get => _sensor;
			set
			{
				if (string.Equals(
					_sensor,
					value,
					StringComparison
						.Ordinal))
				{
					return;
				}

				_sensor = value;
				RaisePropertyChanged(() => Sensor);
			}
		}

		public string ReportName
		{
			get => _reportName;
			set
			{
				if (string.Equals(
					_reportName,
					value,
					StringComparison
						.Ordinal))
				{
					return;
				}

				_reportName = value;
				RaisePropertyChanged(() => ReportName);
			}
		}

		public string ReportDescription
		{
			get => _reportDescription;
			set
			{
				if (string.Equals(
					_reportDescription,
					value,
					StringComparison
						.Ordinal))
				{
					return;
				}

				_reportDescription = value;
				RaisePropertyChanged(() => ReportDescription);
			}
		}

		/// <summary>
		/// A new command is built on every read. ProjectId and BoreholeId are read when it
		/// executes, and their setters raise this property so bindings fetch a fresh instance. The
		/// message passes this view model, which IndicateReportSettingsOpen later compares by
		/// reference.
		/// </summary>
		public ICommand ShowReportSettings
			=> new MvxCommand(
				() =>
				{
					Dispatch(
						new ShowReportSettingsMessage(
							ProjectId,
							BoreholeId,
							this));
				});

		/// <summary>
		/// Set from store state by IndicateReportSettingsOpen rather than by the settings command
		/// itself.
		/// </summary>
		public bool IsReportSettingsOpen
		{
			get => _isSettingsOpen;
			set
			{
				if (_isSettingsOpen == value)
				{
					return;
				}

				_isSettingsOpen = value;
				RaisePropertyChanged(() => IsReportSettingsOpen);
			}
		}

		public bool HasSettings { get; } = true;

		public bool ShowTooltip
		{
			get => _showTooltip;
			set
			{
				if (_showTooltip == value)
				{
					return;
				}

				_showTooltip = value;
				RaisePropertyChanged(() => ShowTooltip);
			}
		}

		public bool CanOpenSeriesReport => OpenSeriesCallback != null;

		/// <summary>
		/// Virtual, so a derived class can change how the callback is stored or exposed.
		/// </summary>
		public virtual Action<string> OpenSeriesCallback
		{
			get => _openSeriesCallback;
			set
			{
				if (Equals(_openSeriesCallback, value))
				{
					return;
				}

				_openSeriesCallback = value;
				RaisePropertyChanged(() => CanOpenSeriesReport);
				RaisePropertyChanged(() => OpenSeriesCallback);
				RaisePropertyChanged(() => CanOpenSeriesReport);

				// Pushes the new availability into every series entry, so their open-series
				// buttons follow the callback. A null callback disables all of them.
				foreach (var series in AllSeries)
				{
					series.OpenSeriesEnabled = value != null;
				}
			}
		}

		/// <summary>
		/// Fallback slider items, built from 10 default radial categories of the selected series'
		/// categorization settings. It yields null when there is no selected series or no series.
		/// </summary>
		private ObservableCollection<MultiSliderItem> _defualtVerticalLines
			=> SelectedSeries
				?.Series
				?.CategorizationSettings
				.CreateDefaultSegmentRadialCategories(10)
				.ToMultiSliderItems();

		/// <summary>
		/// Uses the selected series' own categories when every link in the chain is present. If any
		/// link is null, it falls back to the 10 default categories.
		/// </summary>
		public ObservableCollection<MultiSliderItem> VerticalLineItems
			=> SelectedSeries
				?.Series
				?.CategorizationSettings
				?.Categories
				?.ToMultiSliderItems() ??
			   _defualtVerticalLines;

		public ReportRange SeriesAbsoluteRange
		{
			get => _seriesAbsoluteRange;
			set
			{
				if (Equals(_seriesAbsoluteRange, value))
				{
					return;
				}

				_seriesAbsoluteRange = value;
				RaisePropertyChanged(() => SeriesAbsoluteRange);
			}
		}

		public ObservableCollection<SelectableSegmentReportDisplayModel>
			AllSeries { get; }

		/// <summary>
		/// Keeps exactly one entry flagged: the previous selection is cleared before the new one is
		/// flagged. Callers pass a non-null entry, because the new selection is dereferenced
		/// without a check.
		/// </summary>
		public SelectableSegmentReportDisplayModel SelectedSeries
		{
			get => _selectedSeries;
			set
			{
				if (_selectedSeries == value)
				{
					return;
				}

				if (_selectedSeries != null)
				{
					_selectedSeries.IsSelected = false;
				}

				_selectedSeries = value;
				RaisePropertyChanged(() => _defualtVerticalLines);
				RaisePropertyChanged(() => VerticalLineItems);
				RaisePropertyChanged(() => SelectedSeries);
				_selectedSeries.IsSelected = true;

				// The loaded model is only rewired when it exists and holds a different series.
				// The X range is then recomputed, because UpdateXRange switches on the model's
				// display type.
				if (DisplayModel != null &&
					DisplayModel.Series != _selectedSeries.Series)
				{
					DisplayModel.Series =
						_selectedSeries.Series;
					RaisePropertyChanged(() => DisplayModel);

					UpdateXRange();
				}

				RaisePropertyChanged(() => SelectedSeries);
				// Records the choice in the store under InstanceId. Update later reads it back
				// from the workspace graph entry as SelectedSeries.
				Dispatch(
					new ChangeSelectedSeriesForReportMessage(
						InstanceId,
						_selectedSeries.Name));
			}
		}

		/// <summary>
		/// DataLoaded is computed from this model, so both notifications are raised together.
		/// </summary>
		public SegmentReportDisplayModel DisplayModel
		{
			get => _displayModel;
			private set
			{
				if (Equals(_displayModel, value))
				{
					return;
				}

				_displayModel = value;
				RaisePropertyChanged(() => DataLoaded);
				RaisePropertyChanged(() => DisplayModel);
			}
		}

		public List<SelectablePixelMode> AllPixelModes { get; }

		public ObservableCollection<SelectablePixelMode> PixelModes { get; } =
			new ObservableCollection<SelectablePixelMode>();

		/// <summary>
		/// Unlike SelectedSeries, this setter accepts null. Null only clears the previous flag and
		/// leaves the display model untouched.
		/// </summary>
		public SelectablePixelMode SelectedPixelMode
		{
			get => _selectedPixelMode;
			set
			{
				//No operation if the value is the same.
				if (_selectedPixelMode == value)
				{
					return;
				}

				if (_selectedPixelMode != null)
				{
					_selectedPixelMode.IsSelected = false;
				}

				_selectedPixelMode = value;
				RaisePropertyChanged(() => SelectedPixelMode);
				if (_selectedPixelMode != null)
				{
					_selectedPixelMode.IsSelected = true;
				}

				RaisePropertyChanged(() => SelectedPixelMode);
				// The pixel mode is copied into the display model and the X range recomputed. The
				// loss/gain and Z-score calculations both receive the display model, so their
				// results can depend on it.
				if (DisplayModel != null &&
					_selectedPixelMode != null)
				{
					DisplayModel.PixelMode =
						_selectedPixelMode.PixelMode;
					RaisePropertyChanged(() => DisplayModel);

					UpdateXRange();
				}
			}
		}

		/// <summary>
		/// True only when a display model exists and has at least one segment.
		/// </summary>
		public bool DataLoaded
			=> DisplayModel?.Segments != null &&
			   DisplayModel.Segments.Count > 0;

		public double EndDepth
		{
			get => _endDepth;
			private set
			{
				if (_endDepth == value)
				{
					return;
				}

				_endDepth = value;
				RaisePropertyChanged(() => EndDepth);
			}
		}

		public double StartDepth
		{
			get => _startDepth;
			private set
			{
				if (_startDepth == value)
				{
					return;
				}

				_startDepth = value;
				RaisePropertyChanged(() => StartDepth);
			}
		}

		public bool HasLegend
		{
			get => _hasLegend;
			protected set
			{
				if (_hasLegend == value)
				{
					return;
				}

				_hasLegend = value;
				RaisePropertyChanged(() => HasLegend);
			}
		}

		public bool ShowLegendOverride
		{
			get => _showLegendOverride;
			set
			{
				if (_showLegendOverride == value)
				{
					return;
				}

				_showLegendOverride = value;
				RaisePropertyChanged(() => ShowLegendOverride);
			}
		}

		public bool CanChangeLegendColours => false;

		public bool UseUniqueColours
		{
			get => _useUniqueColours;
			set
			{
				if (_useUniqueColours == value)
				{
					return;
				}

				Dispatch(new UseUniqueReportColoursMessage(InstanceId, value));
				RaisePropertyChanged(() => UseUniqueColours);
			}
		}

		/// <summary>
		/// Each real change is reported to the delegate, including changes applied by Update from
		/// store state.
		/// </summary>
		public double SelectedDepth
		{
			get => _selectedDepth;
			set
			{
				if (_selectedDepth == value)
				{
					return;
				}

				_selectedDepth = value;
				RaisePropertyChanged(() => SelectedDepth);

				Delegate?.DepthSelected(
					this,
					_selectedDepth);
			}
		}

		/// <summary>
		/// These expose the padded bounds from the last UpdateXRange. MaxXValue is 1 before any
		/// data.
		/// </summary>
		public double MinXValue => _minXValue;
		public double MaxXValue => _maxXValue;

		public BoreholeReportModel Model
		{
			get => _model;
			private set
			{
				if (Equals(_model, value))
				{
					return;
				}

				_model = value;
				RaisePropertyChanged(() => Model);
			}
		}
		
		/// <summary>
		/// The getter builds a new range from the current padded bounds on every read. UpdateXRange
		/// raises its change after recomputing them.
		/// </summary>
		public ReportRange XRange
		{
			get => new ReportRange
			{
				From = _minXValue,
				To = _maxXValue
			};

			set
			{
				if (Equals(XRange, value))
				{
					return;
				}
				RaisePropertyChanged(() => XRange);
			}
		}

		/// <summary>
		/// Retries against the store's current state, going through the same guarded path as
		/// Update. A fetch therefore only goes out when none is running and no box has segments.
		/// </summary>
		public ICommand RetryCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					LoadSegmentDataHandler(_store.State);
				});
			}
		}

		void LoadSegmentDataHandler(AppState state)
		{
			var boreholeState = AppStateSelectors.GetBoreholeState(state, BoreholeId);
			LoadSegmentData(boreholeState);
		}

		public ICommand ExportCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					var can = CanBeExported;
				});
			}
		}

		public ICommand ShowSettingsCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
				});
			}
		}

		/// <summary>
		/// Removal is delegated to the owning container through the delegate. RemoveCommand instead
		/// goes through the container's current instance.
		/// </summary>
		public void RemoveReport()
		{
			Delegate?.RemoveItemFromBackgroundThread(this);
		}

		public string FileId
		{
			get => _fileId;
			private set
			{
				if (string.Equals(_fileId, value, StringComparison.Ordinal))
				{
					return;
				}

				_fileId = value;
				RaisePropertyChanged(() => FileId);
			}
		}

		IFileKey FileKey
		{
			get => _fileKey;
			set
			{
				if (Equals(_fileKey, value))
				{
					return;
				}

				_fileKey = value;
				RaisePropertyChanged(() => FileKey);
			}
		}

		IReportRetrievalRequest RetrievalRequest
		{
			get => _retrievalRequest;
			set
			{
				if (Equals(_retrievalRequest, value))
				{
					return;
				}

				_retrievalRequest = value;
				RaisePropertyChanged(() => RetrievalRequest);
			}
		}

		/// <summary>
		/// ShowReportSettings and RetryCommand are also raised here, so bindings re-read those
		/// commands after the identifier changes.
		/// </summary>
		public string ProjectId
		{
			get => _projectId;
			set
			{
				if (string.Equals(_projectId, value, StringComparison.Ordinal))
				{
					return;
				}

				_projectId = value;
				RaisePropertyChanged(() => ShowReportSettings);
				RaisePropertyChanged(() => RetryCommand);
				RaisePropertyChanged(() => ProjectId);
			}
		}

		/// <summary>
		/// BoreholeId selects which borehole state Update and LoadSegmentData read from the store.
		/// </summary>
		public string BoreholeId
		{
			get => _boreholeId;
			set
			{
				if (string.Equals(_boreholeId, value, StringComparison.Ordinal))
				{
					return;
				}

				_boreholeId = value;
				RaisePropertyChanged(() => ShowReportSettings);
				RaisePropertyChanged(() => RetryCommand);
				RaisePropertyChanged(() => BoreholeId);
			}
		}

		protected MineralLegendHolder
			LegendHolder
		{
			get => _legendHolder;
			set
			{
				if (Equals(_legendHolder, value))
				{
					return;
				}

				_legendHolder = value;
				RaisePropertyChanged(() => LegendHolder);
			}
		}

		public bool HasProjectView => false;

		public ICommand CompareInProjectCommand => new MvxCommand(() =>
		{

		});

		public ReportRange DepthRange
		{
			get => _depthRange;
			private set
			{
				if (Equals(_depthRange, value))
				{
					return;
				}

				if (_depthRange?.Equals(value) == true)
				{
					return;
				}

				_depthRange = value;
				RaisePropertyChanged(() => DepthRange);
				RaisePropertyChanged(() => DepthRange);
			}
		}

		/// <summary>
		/// Accepts a new window and copies its bounds into VisibleStartDepth and VisibleEndDepth.
		/// GetDepthPercentage, PanBy and ZoomRatio read those fields.
		/// </summary>
		public ReportRange VisibleRange
		{
			get => _visibleRange;
			set
			{
				if (Equals(_visibleRange, value))
				{
					return;
				}

				// A null range is ignored, and the previous window stays in place.
				if (value == null)
				{
					return;
				}

				if (_visibleRange?.Equals(value) == true)
				{
					return;
				}

				_visibleRange = value;
				RaisePropertyChanged(() => VisibleRange);
				// Bounds are only written when they differ. When ChangeVisibleDepth sets the
				// fields first, both checks are false.
				if (_visibleRange.From != VisibleStartDepth)
				{
					VisibleStartDepth = _visibleRange.From;
				}
				if (_visibleRange.To != VisibleEndDepth)
				{
					VisibleEndDepth = _visibleRange.To;
				}
				RaisePropertyChanged(() => VisibleRange);
			}
		}



		/// <summary>
		/// Update calls this on every state change, so the guards keep requests from repeating.
		/// There are three early exits: the borehole state is missing, a segment fetch is already
		/// running, or any box already holds segment state. Otherwise one FetchBoreholeDepthInfo is
		/// dispatched with the segment read model.
		/// </summary>
		void LoadSegmentData(BoreholeState boreholeState)
		{
			if (boreholeState == null)
			{
				return;
			}

			if (boreholeState.Segments.IsFetching)
			{
				return;
			}

			if (boreholeState.Boxes.Values.Any(x => x.SegmentsState.Any()))
			{
				return;
			}

			Dispatch(
				new FetchBoreholeDepthInfo(
					ProjectId,
					BoreholeId,
					_segmentReadModel));
		}

		/// <summary>
		/// Sets BoreholeId before ProjectId. Each setter raises the command notifications, so
		/// bindings see both identifiers once this returns.
		/// </summary>
		internal void Init(
			BoreholeReportModel reportOptions,
			ImportedReport importedReport,
			IEnumerable<BoreholeReportModel> intervals)
		{
			Model = reportOptions;
			Title = reportOptions.ReportName;
			ReportName =
				reportOptions.ReportName;

			BoreholeId =
				reportOptions.BoreholeId;
			ProjectId =
				reportOptions.ProjectId;

			RaisePropertyChanged(
				() =>
					CanBeExported);
			RaisePropertyChanged(() => HasProjectView);
		}

		/// <summary>
		/// Unlike Init, this leaves Model and ProjectId untouched and only sets names and
		/// BoreholeId. Being virtual, a subclass may add more.
		/// </summary>
		public virtual void ManualInit(ReportDisplayOptions reportOptions)
		{
			Title = reportOptions.Name;
			ReportName =
				reportOptions.Name;

			BoreholeId =
				reportOptions.BoreholeId;

			RaisePropertyChanged(() =>
				CanBeExported);
			RaisePropertyChanged(() => HasProjectView);
		}

		/// <summary>
		/// Called for imported reports
		/// </summary>
		public virtual void InitWithData(ImportedReport importedReport,
										 string data)
		{
			Title = importedReport.Name;
			ReportDescription =
				importedReport.Description;

			_setData = data;
			RaisePropertyChanged(() => HasProjectView);
		}

		/// <summary>
		/// Only the first call has any effect: it copies the navigation state's project into
		/// ProjectId.
		/// </summary>
		void Initialize(AppState state)
		{
			if (_initialized)
			{
				return;
			}

			_initialized = true;

			ProjectId = state.NavigationState.ProjectId;
		}

		/// <summary>
		/// The steps run in a fixed order on each store update. First, workspace series sync. Then
		/// the callback pickup and a guarded data fetch. Then the settings-panel flag, selected
		/// depth, display order and export flag. Last, an X range recompute that uses whatever
		/// DisplayModel now holds.
		/// </summary>
		protected override async void Update(AppState state)
		{
			var segments =
				new ObservableCollection<
					SelectableSegmentReportDisplayModel>
					(AllSeries);
			// Only reacts when the selected workspace (where each report's selected series is
			// stored) has changed since the last update, so user picks are not overwritten on
			// every state tick.
			var project = state.GetProject(ProjectId);
			if (DidChange(
				project?.WorkspacesChanged, "WorkspacesChanged")
				)
			{
				// The report's own entry in the selected workspace is found by comparing the
				// graph's UniqueId with InstanceId.
				var instance =
					project?.SelectedWorkspace?.Graphs?.FirstOrDefault(
							 x => x.UniqueId == InstanceId);
				if (instance != null)
				{
					var seriesToSelect =
						segments.FirstOrDefault(
							x => x.Name ==
									 instance
										 .
										 SelectedSeries);
					if (
						seriesToSelect != null &&
						seriesToSelect !=
						SelectedSeries)
					{
						// A different pending series name than the one the store now reports
						// causes the matched entry to become the selected series. The lookup is
						// done on the copy made above.
						if (
							!string.IsNullOrWhiteSpace(
								SeriesToSelect) &&
							SeriesToSelect !=
							instance.
								SelectedSeries)
						{
							SelectedSeries =
								seriesToSelect;
						}
						// The store's name is remembered whether or not a switch happened. On the
						// first pass SeriesToSelect is empty, so no switch is made and only the
						// name is stored. A later pass reporting a different name then matches a
						// series and selects it.
						SeriesToSelect =
							instance
								.
								SelectedSeries;
					}
				}
			}

			// The callback is only taken while none is set. Once an entry keyed by InstanceId is
			// found, it is kept and the series buttons are enabled through the setter.
			if (OpenSeriesCallback == null &&
				state.Projects
					 .CallbackReports
					 .Instances
					 .SafeValue(InstanceId) !=
				null)
			{
				OpenSeriesCallback =
					state.Projects
						 .CallbackReports
						 .Instances
						 .SafeValue(InstanceId);
			}

			var boreholeState =
				AppStateSelectors
					.GetBoreholeState(
						state,
						BoreholeId);

			LoadSegmentData(boreholeState);

			IndicateReportSettingsOpen(boreholeState);
			var selectedDepth =
				AppStateSelectors
					.GetSelectedDepthForBorehole(
						state,
						BoreholeId);
			// A store depth is applied only when it belongs to this borehole and differs from the
			// current one. Applying it goes through the setter, which also notifies the delegate.
			if (
				selectedDepth != null &&
				selectedDepth.Value.Object ==
				BoreholeId &&
				SelectedDepth != selectedDepth.Value.Depth)
			{
				SelectedDepth =
					selectedDepth.Value.Depth;
			}

			// Mirrors the Order of this report's workspace graph entry. It falls back to 0 when
			// the project, workspace or entry is missing.
			DisplayOrder = project?.SelectedWorkspace
							?.Graphs?.FirstOrDefault(x => x.UniqueId == InstanceId)
							?.Order ?? 0;

			// Export is allowed only when every condition holds: the Workspaces navigation option,
			// one of the three mosaic pages, the CoreLog environment, and the last settings flag.
			// Any other combination turns it off again on the next update.
			if (state.NavigationState.CurrentNavigationOption ==
				NavigationOptions.Workspaces &&
				((state.NavigationState.PageName ==
				  NamedPages.MosaicSummary.Name ||
				  state.NavigationState.PageName ==
				  NamedPages.MosaicGuide.Name ||
				  state.NavigationState.PageName ==
				  NamedPages.MosaicReport.Name) &&
				 state.SettingsState.CurrentEnvironment.Equals(AppEnvironment.CoreLog))
				 && state.SettingsState.UseTelerikFonts)
			{
				UserCanExportReport = true;
			}
			else
			{
				UserCanExportReport = false;
			}

			UpdateXRange();
		}

		/// <summary>
		/// Only acts when the ShowReportSettings slice has a new timestamp, so unrelated updates
		/// keep the current flag. The panel counts as open for this report only when the slice's
		/// Object is this exact instance.
		/// </summary>
		void IndicateReportSettingsOpen(BoreholeState boreholeState)
		{
			if (boreholeState == null)
			{
				return;
			}

			if (!DidChange(
				boreholeState.Reports
							 .ShowReportSettings
							 .LastUpdated(
								 nameof(boreholeState
									   .Reports
									   .ShowReportSettings))
			))
			{
				return;
			}

			IsReportSettingsOpen = boreholeState.Reports
										 .ShowReportSettings
										 .Object == this;
			RaisePropertyChanged(() => IsReportSettingsOpen);
		}

		/// <summary>
		/// Without a series or with zero segments the range resets to 0 to 1. A display type other
		/// than the two handled ones leaves the previous bounds in place. XRange is raised on every
		/// path except the early reset.
		/// </summary>
		void UpdateXRange()
		{
			if (DisplayModel?.Series == null ||
				DisplayModel?.Segments
							.Count ==
				0)
			{
				_minXValue = 0;
				_maxXValue = 1;

				return;
			}

			switch (DisplayModel.Series.DisplayType)
			{
				case SegmentReportDisplayType.CoreLossGain:
				{
					UpdateXRangeForCoreLossGain();
					break;
				}
				case SegmentReportDisplayType.ZScore:
				{
					UpdateXRangeForZScore();
					break;
				}
			}

            RaisePropertyChanged(() => XRange);
		}

		/// <summary>
		/// SeriesAbsoluteRange gets the raw minimum and maximum Z-scores. The plotted bounds are
		/// then scaled.
		/// </summary>
		void UpdateXRangeForZScore()
		{
			var zScores =
				DisplayModel.Segments
							.CalculateZScores(DisplayModel);

			var min = double.MaxValue;
			var max = double.MinValue;

			foreach (var segmentZScore in zScores)
			{
				min =
					Math.Min(
						min,
						segmentZScore.ZScore);
				max =
					Math.Max(
						max,
						segmentZScore.ZScore);
			}

			SeriesAbsoluteRange =
				new ReportRange
				{
					From = min,
					To = max
				};

			// Both bounds are multiplied by 1.1. A range of -2 to 3 becomes -2.2 to 3.3. A
			// positive minimum such as 0.5 becomes 0.55, which moves it up rather than down.
			min = min * 1.1;
			max = max * 1.1;

			_minXValue = min;
			_maxXValue = max;
		}

		/// <summary>
		/// Reads the second element of each loss/gain entry as the plotted value.
		/// SeriesAbsoluteRange receives the unpadded minimum and maximum.
		/// </summary>
		void UpdateXRangeForCoreLossGain()
		{
			var lossGains =
				DisplayModel.Segments
							.CalculateCoreLossGain(
								DisplayModel);

			var min = double.MaxValue;
			var max = double.MinValue;

			foreach (var lossGain in lossGains)
			{
				min =
					Math.Min(min, lossGain[1]);
				max =
					Math.Max(max, lossGain[1]);
			}

			SeriesAbsoluteRange =
				new ReportRange
				{
					From = min,
					To = max
				};

			// Pads each bound by 10%, so a loss/gain range of -4 to 6 is drawn as -4.4 to 6.6.
			// When all values are positive the minimum still moves down, so 2 to 5
			// becomes 1.8 to 5.5.
			min = min - Math.Abs(min) * 0.1;
			max = max * 1.1;

			_minXValue = min;
			_maxXValue = max;
		}

		/// <summary>
		/// Moves the window back to the stored limits through the field setters only, so
		/// VisibleRange is not updated here.
		/// </summary>
		void ResetDepth()
		{
			VisibleStartDepth = _minDepth;
			VisibleEndDepth = _maxDepth;
		}


		public bool IsLoading
		{
			get => _isLoading;
			set
			{
				if (_isLoading == value)
				{
					return;
				}

				_isLoading = value;
				RaisePropertyChanged(() => IsLoading);
			}
		}

		public bool UserCanExportReport
		{
			get => _userCanExportReport;
			private set
			{
				if (_userCanExportReport == value)
				{
					return;
				}

				_userCanExportReport = value;
				RaisePropertyChanged(() => UserCanExportReport);
			}
		}

		public bool CanBeExported => false;

		public bool HasResults
		{
			get => _hasResults;

			set
			{
				if (_hasResults == value)
				{
					return;
				}

				_hasResults = value;
				RaisePropertyChanged(() => CanShowVerticalLines);
				RaisePropertyChanged(() => HasResults);
			}
		}

		/// <summary>
		/// Any non-null message counts as an error, including a blank one. The setter only ends
		/// loading and clears results for messages that are not blank.
		/// </summary>
		public bool HasError => ErrorMessage != null;

		public string ErrorMessage
		{
			get => _errorMessage;
			set
			{
				if (string.Equals(
					_errorMessage,
					value,
					StringComparison
						.Ordinal))
				{
					return;
				}

				_errorMessage = value;
				RaisePropertyChanged(() => HasError);
				RaisePropertyChanged(() => ErrorMessage);
				RaisePropertyChanged(() => ErrorMessage);
				RaisePropertyChanged(() => HasError);

				// A real message stops loading and clears HasResults. That setter also raises
				// CanShowVerticalLines, which hides the vertical-line option.
				if (!string.IsNullOrWhiteSpace(_errorMessage))
				{
					IsLoading = false;
					HasResults = false;
				}
			}
		}

		public double HoverDepth => _hoverDepth;

		/// <summary>
		/// Gets the position of the given depth within the visible range as a fraction
		/// </summary>
		double GetDepthPercentage(double depth)
		{
			var range = VisibleEndDepth -
						VisibleStartDepth;
			return
				(depth -
				 VisibleStartDepth) /
				range;
		}

		/// <summary>
		/// Both bounds change without notifications. Bindings learn of window changes through
		/// VisibleRange instead.
		/// </summary>
		public double VisibleStartDepth
		{
			get => _visibleStartDepth;
			private set => _visibleStartDepth = value;
		}

		public double VisibleEndDepth
		{
			get => _visibleEndDepth;
			private set => _visibleEndDepth = value;
		}

		public bool DidResize
		{
			get => _didResize;
			set
			{
				if (_didResize == value)
				{
					return;
				}

				_didResize = value;
				RaisePropertyChanged(() => DidResize);
			}
		}

		public bool AllowExport
		{
			get => _allowExport;
			set
			{
				if (_allowExport == value)
				{
					return;
				}

				_allowExport = value;
				RaisePropertyChanged(() => AllowExport);
				RaisePropertyChanged(() => AllowExport);
				RaisePropertyChanged(() => CanBeExported);
			}
		}

		public bool CanConfigure => false;

		public bool IsImportedReport
		{
			get => _isImportedReport;
			set
			{
				if (_isImportedReport == value)
				{
					return;
				}

				_isImportedReport = value;
				RaisePropertyChanged(() => IsImportedReport);
			}
		}

		public int Order
		{
			get => _order;
			set
			{
				if (_order == value)
				{
					return;
				}

				_order = value;
				RaisePropertyChanged(() => Order);
			}
		}

		/// <summary>
		/// Kept in step with the workspace graph order by Update. Order is only changed by outside
		/// callers.
		/// </summary>
		public int DisplayOrder
		{
			get => _displayOrder;
			set
			{
				if (_displayOrder == value)
				{
					return;
				}

				_displayOrder = value;
				RaisePropertyChanged(() => DisplayOrder);
			}
		}

		public bool IsDragging
		{
			get => _isDragging;
			set
			{
				if (_isDragging == value)
				{
					return;
				}

				_isDragging = value;
				RaisePropertyChanged(() => IsDragging);
				RaisePropertyChanged(
					() => IsDragging);
			}
		}

		public bool IsDropTarget
		{
			get => _isDropTarget;
			set
			{
				if (_isDropTarget == value)
				{
					return;
				}

				_isDropTarget = value;
				RaisePropertyChanged(() => IsDropTarget);
				RaisePropertyChanged(
					() => IsDropTarget);
			}
		}

		/// <summary>
		/// The workspace series name Update saw last, used to detect when the stored selection
		/// differs from the one before.
		/// </summary>
		public string SeriesToSelect
		{
			get => _seriesToSelect;
			set
			{
				if (string.Equals(
					_seriesToSelect,
					value,
					StringComparison
						.Ordinal))
				{
					return;
				}

				_seriesToSelect = value;
				RaisePropertyChanged(() => SeriesToSelect);
			}
		}

		public int MaxWidth => 280;

		/// <summary>
		/// Values above MaxWidth are clamped. For example, setting 300 stores 280. The equality
		/// test runs before clamping, so the notification fires even when the stored value stays
		/// 280.
		/// </summary>
		public int Width
		{
			get => _width;
			set
			{
				if (value == _width)
				{
					return;
				}

				_width = Math.Min(MaxWidth, value);
				RaisePropertyChanged(() => Width);
			}
		}

		public int LeftMargin
		{
			get => _leftMargin;
			set
			{
				if (_leftMargin == value)
				{
					return;
				}

				_leftMargin = value;
				RaisePropertyChanged(() => LeftMargin);
			}
		}

		/// <summary>
		/// A pan is all-or-nothing: if either edge would leave the limits, nothing moves. Example:
		/// with limits 0 to 500 and a window of 480 to 500, a pan of +30 would end at 530 and is
		/// rejected, not clamped to 500. A pan that is applied is reported to the delegate as a
		/// user change.
		/// </summary>
		public void PanBy(double panDepthChange)
		{
			if (VisibleStartDepth + panDepthChange < _minDepth)
			{
				return;
			}

			if (VisibleEndDepth + panDepthChange > _maxDepth)
			{
				return;
			}

			ChangeVisibleDepth(VisibleStartDepth + panDepthChange,
							   VisibleEndDepth + panDepthChange);
			Delegate?.UserChangedVisibleDepth(this);
		}

		public double GlobalSmallestZoomDepth
		{
			get => _globalSmallestZoomDepth;
			private set => _globalSmallestZoomDepth = value;
		}

		public double SmallestZoomDepth => _smallestZoomDepth;

		/// <summary>
		/// Only stores the limits; the visible window is moved by ChangeVisibleDepth.
		/// </summary>
		public void ChangeDepthLimits(double min, double max)
		{
			_maxDepth = max;
			_minDepth = min;
		}

		/// <summary>
		/// The end is written before the start. By the time VisibleRange is assigned, its setter
		/// finds both fields already equal and does not rewrite them, but still raises its
		/// notification.
		/// </summary>
		public void ChangeVisibleDepth(double start, double end)
		{
			_isUserVisibilityChange = false;
			VisibleEndDepth = end;
			VisibleStartDepth = start;

			// A window narrower than the recorded global minimum, or a global minimum below the
			// per-report one, lowers the global value. It becomes the smaller of the new span and
			// _smallestZoomDepth.
			if (end - start < _globalSmallestZoomDepth || this.GlobalSmallestZoomDepth < this.SmallestZoomDepth)
			{
				GlobalSmallestZoomDepth = Math.Min(end - start, _smallestZoomDepth);
			}

			VisibleRange = new ReportRange
			{
				From = VisibleStartDepth,
				To = VisibleEndDepth
			};

			_isUserVisibilityChange = true;
		}

		/// <summary>
		/// Both spans are rounded to two decimals before dividing. Example: limits 0 to 500 and a
		/// window of 100 to 225 give 1 - 125/500 = 0.75. Equal limits divide by zero and yield
		/// infinity or NaN.
		/// </summary>
		public double ZoomRatio()
		{
			var visible = Math.Round(VisibleEndDepth - VisibleStartDepth, 2);
			var total = Math.Round(_maxDepth - _minDepth, 2);
			return 1 - visible / total;
		}

		public void SelectNamedData(string dataName)
		{

		}

		public void ChangeNamedDataVisibility(string dataName, bool isVisible)
		{

		}

		/// <summary>
		/// Virtual with a protected setter, so derived reports can supply and replace the list of
		/// graph types.
		/// </summary>
		public virtual ObservableCollection<ReportGraphTypeModel>
			GraphTypes
		{
			get => _graphTypes;
			protected set
			{
				if (Equals(_graphTypes, value))
				{
					return;
				}

				_graphTypes = value;
				RaisePropertyChanged(() => GraphTypes);
			}
		}

		public virtual ReportGraphTypeModel
			SelectedGraphType
		{
			get => _selectedGraphType;
			set
			{
				if (Equals(_selectedGraphType, value))
				{
					return;
				}

				_selectedGraphType = value;
				RaisePropertyChanged(() => SelectedGraphType);
			}
		}

		public bool IsVisible
		{
			get => _isVisible;
			set
			{
				if (_isVisible == value)
				{
					return;
				}

				_isVisible = value;
				RaisePropertyChanged(() => IsVisible);
				RaisePropertyChanged(() => IsVisible);
			}
		}

		/// <summary>
		/// The base close logic runs first, then the report disposes itself.
		/// </summary>
		public override void OnClose()
		{
			base.OnClose();
			Dispose();
		}

		bool _disposed;

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Only records that disposal happened, so a repeated call returns at once.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			_disposed = true;
		}

		public void ChangeCategorizationSettings(string dataName, CategorizationSettings settings)
		{
		}

		public void RaiseIsMouseOverInReportSettingsOpenPropertyChanged()
		{
			RaisePropertyChanged(() => IsMouseOverInReportSettingsOpen);
		}

		public bool IsMouseOverInReportSettingsOpen
		{
			get
			{
				var reportSettings = SegmentReportSettingsSidePanelViewModel.GetCurrent();

				return false;
			}
		}

		/// <summary>
		/// These values come from the current side panel, which this view model does not observe,
		/// so outside code calls this method to prompt a re-read.
		/// </summary>
		public void RaiseIsLinkedInReportSettingsOpenPropertyChanged()
		{
			RaisePropertyChanged(() => IsLinkedInReportSettingsOpen);
		}

		/// <summary>
		/// True only when the open report-settings panel's linked depth report holds this exact
		/// instance. Without an open panel it is false.
		/// </summary>
		public bool IsLinkedInReportSettingsOpen
		{
			get
			{
				var reportSettings = ReportSettingsSidePanelViewModel.GetCurrent();
				if (reportSettings != null)
				{
					return reportSettings.ViewModel?.SelectedLinkableDepthReport?.ViewModel == this;
				}

				return false;
			}
		}

		public bool CanShowVerticalLines => HasResults;

		/// <summary>
		/// The flag lives in DepthReport, which is created with the instance and never replaced, so
		/// the getter's null fallback does not arise. A change is also sent to the store together
		/// with the current DisplayModel.
		/// </summary>
		public bool ShowVerticalLines
		{
			get => DepthReport?.ShowVerticalLines ?? false;
			set
			{
				if (ShowVerticalLines == value)
				{
					return;
				}

				if (DepthReport != null &&
					DepthReport.ShowVerticalLines != value)
				{
					DepthReport.ShowVerticalLines = value;
					Dispatch(
						new ChangeSettingsForSegmentReportMessage(ProjectId, InstanceId, DisplayModel));
					RaisePropertyChanged(() => ShowVerticalLines);
				}

				RaisePropertyChanged(() => ShowVerticalLines);
			}
		}

		public bool ShowRangeHeatmap
		{
			get => _showRangeHeatmap;
			set
			{
				if (_showRangeHeatmap == value)
				{
					return;
				}

				_showRangeHeatmap = value;
				RaisePropertyChanged(() => ShowRangeHeatmap);
			}
		}

		public bool NormalizeReport
		{
			get => _normalizeReport;
			set
			{
				if (_normalizeReport == value)
				{
					return;
				}

				_normalizeReport = value;
				RaisePropertyChanged(() => NormalizeReport);
			}
		}

		public bool OverrideGraphColours
		{
			get => _overrideGraphColours;
			set
			{
				if (_overrideGraphColours == value)
				{
					return;
				}

				_overrideGraphColours = value;
				RaisePropertyChanged(() => OverrideGraphColours);
			}
		}

		public bool FillReport
		{
			get => _fillReport;
			set
			{
				if (_fillReport == value)
				{
					return;
				}

				_fillReport = value;
				RaisePropertyChanged(() => FillReport);
			}
		}
		
		public bool Heatmap
		{
			get => _heatmap;
			set
			{
				if (_heatmap == value)
				{
					return;
				}

				_heatmap = value;
				RaisePropertyChanged(() => Heatmap);
			}
		}
		public SegmentDepthReport DepthReport { get; } = new SegmentDepthReport();
		const int _minimumGraphPointsToPlot = 30;

		/// <summary>
		/// Removes through the container's current instance, not through Delegate as RemoveReport
		/// does.
		/// </summary>
		public ICommand RemoveCommand => new MvxCommand(Remove);

		public void Remove()
		{
			BoreholeItemsContainerViewModel.GetCurrent()
										   ?.RemoveItem(this);
		}

		bool _numberOfLinesChanged;
		int _numberOfLines;
		/// <summary>
		/// These fields back the drag, drop-target and Order properties declared above.
		/// </summary>
		bool _isDragging;
		bool _isDropTarget;
		int _order;
	}
}
