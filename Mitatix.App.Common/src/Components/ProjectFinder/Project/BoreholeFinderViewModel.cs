/*
 * Lists one project's boreholes from the store's AppState and keeps search text, group choice,
 * tags, sort order and detail-view columns in step with that state. Update reads the project state
 * each time it is called. It rebuilds borehole display models and tags when their inputs change,
 * reapplies the group filter and then the text and tag filter, and pushes per-aspect status into
 * the loaders. Four collections are shared throughout: _allBoreholes holds every model, Boreholes
 * the group subset, MatchingBoreholes the filter matches, and OrderedBoreholes those matches
 * sorted by the active column header. Commands either dispatch store actions or open dialogs, and
 * detail data is requested only in the details view when IsTCUser is true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using Mitatix.App.Common.Components.Telemetry.Messages;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.General.Layout;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.ApplicationLauncher;
using Mitatix.App.Common.Services.CsvExporters;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using IXTADOR.Shared.Services.Quality;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using static IXTADOR.Shared.Services.Report.DataTransferObjects.ReportAvailabilityModelExtensions;
using Mitatix.App.Common.Components.Masking.QualityAssurance;
using Mitatix.App.Common.Components.Masking;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
	public partial class BoreholeFinderViewModel : MvxComponent<AppState>, ILaunchNavigateToBoreholeHandler, IShowDialogHandler, IProjectSpecific
	{
		private readonly IMvxViewModelLoader _viewModelLoader;
		private readonly IApplicationLaunchService _applicationLaunchService;
		private readonly IAuthenticationContext _authenticationContext;

		/// <summary>
		/// Each command getter builds a new MvxCommand on every read. None of the commands from
		/// here to NavigateToProjectSpectralClassificationCommand passes a CanExecute check, so
		/// guards such as CanExportReports are checked inside the handlers instead.
		/// </summary>
		public ICommand EditProjectCommand
		{
			get { return new MvxCommand(ShowEditView); }
		}

		public ICommand ViewStatisticsCommand
		{
			get { return new MvxCommand(ViewStats); }
		}

		public ICommand DownloadInformationCommand
		{
			get { return new MvxCommand(DownloadDetails); }
		}

		public ICommand ExportStatsCommand
		{
			get { return new MvxCommand(ExportStats); }
		}

		public ICommand ExportReportsCommand
		{
			get { return new MvxCommand(ExportReports); }
		}

		public ICommand FilterBoreholesCommand
		{
			get { return new MvxCommand(FilterBoreholes); }
		}

		public ICommand CompareReportsCommand
		{
			get { return new MvxCommand(CompareProjectReports); }
		}

		public ICommand ExportToCsvCommand
		{
			get { return new MvxCommand(ExportToCsvCommandHandler); }
		}

		public ICommand NavigateToProjectSpectralClassificationCommand
		{
			get { return new MvxCommand(NavigateToProjectSpectralClassification); }
		}

		public NavigationBarViewModel NavigationBarContainer { get; private set; }

		/// <summary>
		/// Synthetic "All boreholes" group. UpdateBoreholes puts it first in BoreholeGroups
		/// whenever at least one real group is visible, and Filter treats selecting it the same as
		/// selecting no group.
		/// </summary>
		Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.BoreholeGroupDisplayModel _allBoreholesGroup;

		/// <summary>
		/// Counts MatchingBoreholes, the filtered set, not Boreholes, so a search with no hits
		/// reports no results even when the group has boreholes.
		/// </summary>
		public bool HasResults { get { return MatchingBoreholes.Count > 0; } }

		/// <summary>
		/// Returns text only when the search is not blank and nothing matched; otherwise it is
		/// null. For example, the filter DH-9 with no hits gives "DH-9" does not match any
		/// boreholes, with the quotes.
		/// </summary>
		public string NoMatchingResults { get { return HasResults == false && !string.IsNullOrWhiteSpace(BoreholeFilter) ? $"\"{BoreholeFilter}\" does not match any boreholes." : null; } }

		public LoaderViewModel Loader { get; }

		public LoaderViewModel QAQCLoader { get; }

		public LoaderViewModel CaptureLoader { get; }

		public LoaderViewModel SpectralClassificationLoader { get; }

		public LoaderViewModel MineralMapAvailabilityLoader { get; }

		public LoaderViewModel ReportAvailabilityLoader { get; }

		public LoaderViewModel SpectralClassificationProductLoader { get; }

		public LoaderViewModel DepthLoader { get; }

		public LoaderViewModel BoreholeDetailsCsvExportLoader { get; }

		public bool HasAdditionalOptions => CanExportToCsv;

		/// <summary>
		/// Covers the six detail-data loaders and the CSV export loader, but not the main borehole
		/// Loader. CanExportToCsv is false while any of these reports info.
		/// </summary>
		public bool LoadersHasInfo => QAQCLoader.HasInfo || CaptureLoader.HasInfo
										|| SpectralClassificationLoader.HasInfo || MineralMapAvailabilityLoader.HasInfo
										|| ReportAvailabilityLoader.HasInfo || SpectralClassificationProductLoader.HasInfo
										|| BoreholeDetailsCsvExportLoader.HasInfo;

		public bool CanExportReports { get; private set; }

		/// <summary>
		/// True while the report status is still fetching and export is not yet allowed.
		/// UpdateProperties computes it after CanExportReports.
		/// </summary>
		public bool ExportInfoAvailable { get; private set; }

		public class BoreholeNavigation
		{
			public string ProjectName { get; set; }

			public string ProjectId { get; set; }
		}

		public string ProjectName { get; internal set; }

		public bool CanEditDepthPoint { get; private set; }

		public bool ProjectStatisticsEnabled { get; private set; }

		public bool InfoDownloading { get; private set; }

		public bool InfoDownloadFailed { get; private set; }

		public bool InfoAvailable { get; private set; }

		/// <summary>
		/// Closes the options menu, dispatches the project navigation message and then shows the
		/// project reports view.
		/// </summary>
		private void CompareProjectReports()
		{
			IsMoreOptionsOpen = false;
			Dispatch(new NavigateToProjectExplorationMessage(ProjectId));
			ShowViewModel<Reports.ProjectReportsViewModel>();
		}

		public bool CanEditProjectSettings { get; private set; }

		/// <summary>
		/// True when any of the four menu entries is allowed. CanExportReports comes from
		/// UpdateProperties, and the other three come from UpdatePermissions.
		/// </summary>
		public bool HasMoreOptions => CanProjectMineralEdit || CanFilterBoreholes || CanExportReports || CanEditProjectSettings;

		public bool CanProjectMineralEdit { get; private set; }

		private bool _isMoreOptionsOpen = false;

		/// <summary>
		/// The setter raises a change on every assignment, even when the value is the same. Each
		/// menu action sets this to false first so the menu closes.
		/// </summary>
		public bool IsMoreOptionsOpen
		{
			get { return _isMoreOptionsOpen; }
			set
			{
				_isMoreOptionsOpen = value;
				RaisePropertyChanged(() => IsMoreOptionsOpen);
			}
		}

		public string ProjectId { get; set; }

		/// <summary>
		/// The getter always returns null, so a bound list reads back no selection and the same row
		/// can be picked again. Setting it acts as a click that opens the borehole.
		/// </summary>
		public BoreholeDisplayModel SelectedItem { get { return null; } set { SelectBoreholeIfProductsExist(value); } }

		/// <summary>
		/// Ignores a null model and boreholes without products, so rows with no products are not
		/// selectable.
		/// </summary>
		private void SelectBoreholeIfProductsExist(BoreholeDisplayModel model)
		{
			if (model == null || !model.HasProducts)
				return;

			var boreholeId = model.Borehole._id;

			SelectBorehole(ProjectId, boreholeId);
		}

		public bool HasProjectOptions => ProjectStatisticsEnabled || CanEditDepthPoint;

		/// <summary>
		/// _allBoreholes holds one display model per project borehole, in name order when it is
		/// rebuilt. Boreholes is the part of it in the selected group, reordered by SortBoreholes.
		/// MatchingBoreholes is the part of Boreholes that passes the text filter, plus boreholes
		/// tagged by a selected tag.
		/// </summary>
		private List<BoreholeDisplayModel> _allBoreholes = new List<BoreholeDisplayModel>();
		public ObservableCollection<BoreholeDisplayModel> Boreholes { get; } = new ObservableCollection<BoreholeDisplayModel>();
		public ObservableCollection<BoreholeGroupDisplayModel> BoreholeGroups { get; } = new ObservableCollection<BoreholeGroupDisplayModel>();
		/// <summary>
		/// A set, so a borehole that matches the text and also carries a selected tag is listed
		/// once.
		/// </summary>
		public HashSet<BoreholeDisplayModel> MatchingBoreholes { get; } = new HashSet<BoreholeDisplayModel>();

		/// <summary>
		/// Tags whose text matches the current filter. UpdateMatchedTags empties it when the filter
		/// is blank.
		/// </summary>
		public ObservableCollection<TagDisplayModel> MatchingTags { get; } = new ObservableCollection<TagDisplayModel>();

		/// <summary>
		/// Union of the four tag sources. Each source keeps its own tags in the fields below so
		/// that a rebuild can remove just those entries from AllTags before adding fresh ones.
		/// </summary>
		public List<TagDisplayModel> AllTags { get; } = new List<TagDisplayModel>();

		/// <summary>
		/// Image tags are keyed by product id, report tags by report product key and annotation
		/// tags by definition id. Mineral tags are a plain list because they are always rebuilt
		/// whole.
		/// </summary>
		private Dictionary<string, TagDisplayModel> _imageProductTags { get; } = new Dictionary<string, TagDisplayModel>();
		private Dictionary<string, TagDisplayModel> _reportTags { get; } = new Dictionary<string, TagDisplayModel>();
		private Dictionary<string, TagDisplayModel> _annotationTags { get; } = new Dictionary<string, TagDisplayModel>();
		private List<TagDisplayModel> _mineralTags { get; } = new List<TagDisplayModel>();

		/// <summary>
		/// SortBoreholes compares the selected option by reference with these three instances. A
		/// different SortOption with the same Name therefore matches no branch and leaves the order
		/// unchanged.
		/// </summary>
		public List<SortOption> SortOptions { get; } = new List<SortOption>();
		private SortOption _alphabeticalSort = new SortOption() { Name = "Alphabetical" };
		private SortOption _recentSort = new SortOption() { Name = "Recent" };
		private SortOption _productSort = new SortOption() { Name = "Most Products" };

		/// <summary>
		/// One long-lived collection is returned from OrderedBoreholes, so bindings keep the same
		/// instance. It is refilled only when ShouldUpdateOrder reports that the order differs.
		/// </summary>
		private readonly ObservableCollection<BoreholeDisplayModel> _orderedBoreholes = new ObservableCollection<BoreholeDisplayModel>();
		/// <summary>
		/// Last seen box count and length for each borehole id. UpdateBoreholes compares against
		/// them to raise bhDataChanged, which leads Update to rebuild the statistics table.
		/// </summary>
		private Dictionary<string, int> _boxNumbers = new Dictionary<string, int>();
		private Dictionary<string, double> _lengths = new Dictionary<string, double>();

		public BoreholeFinderViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader, IApplicationLaunchService applicationLaunchService, IAuthenticationContext authenticationContext)
			: base(store)
		{
			_viewModelLoader = viewModelLoader;
			_applicationLaunchService = applicationLaunchService;
			_authenticationContext = authenticationContext;
			// Each loader is built around one load method, called with force false. Loader.Start
			// is called from UpdateProject, the detail loaders from LoadDetails, and the CSV
			// loader from ExportToCsvCommandHandler.
			Loader = new LoaderViewModel(LoadBoreholes)
			{
				LoadingMessage = $"Loading Boreholes...",
				NoResultsMessage = $"There are no boreholes in this project.",
			};

			QAQCLoader = new LoaderViewModel(() => LoadDetailsViewData(force: false))
			{
				LoadingMessage = $"Loading Box and Core masks...",
			};

			CaptureLoader = new LoaderViewModel(() => LoadCaputureDetailsViewData(force: false))
			{
				LoadingMessage = $"Loading Active days...",
			};

			SpectralClassificationLoader = new LoaderViewModel(() => LoadSpectralClassification(force: false))
			{
				LoadingMessage = $"Loading Spectral Classifications...",
			};

			MineralMapAvailabilityLoader = new LoaderViewModel(() => LoadMineralMapAvailability(force: false))
			{
				LoadingMessage = $"Loading Mineral Map...",
			};

			ReportAvailabilityLoader = new LoaderViewModel(() => LoadReportAvailability(force: false))
			{
				LoadingMessage = $"Loading Report Availability...",
			};

			SpectralClassificationProductLoader = new LoaderViewModel(() => LoadSpectralClassificationProducts(force: false))
			{
				LoadingMessage = $"Loading Spectral Classification Products...",
			};

			BoreholeDetailsCsvExportLoader = new LoaderViewModel(() => ExportBoreholeDetailsAsCsv())
			{
				LoadingMessage = $"Exporting Borehole Details...",
			};
			// Alphabetical is the initial sort. It is set on the field so that the
			// SelectedSortOption setter and its resort are not triggered.
			_selectedSortOption = _alphabeticalSort;
			SortOptions.Add(_alphabeticalSort);
			SortOptions.Add(_recentSort);
			SortOptions.Add(_productSort);

			// The group display model is handed Filter, as every group model built in
			// UpdateBoreholes is.
			_allBoreholesGroup = new BoreholeGroupDisplayModel(new IXTADOR.Shared.Services.ClientResources.DataTransferObjects.BoreholeGroups()
			{
				Title = "All boreholes",
				Description = ""
			}, Filter);

			// Every header shares HandleOrderBy, which clears all other headers. This keeps at
			// most one header sorted at a time.
			NameHeader = new SortHeaderModel(HandleOrderBy);
			BoxCountHeader = new SortHeaderModel(HandleOrderBy);
			BoxMaskHeader = new SortHeaderModel(HandleOrderBy);
			CoreMaskHeader = new SortHeaderModel(HandleOrderBy);
			DepthSegmentHeader = new SortHeaderModel(HandleOrderBy);
			InterpretationReadyHeader = new SortHeaderModel(HandleOrderBy);
			InterpretationEditedHeader = new SortHeaderModel(HandleOrderBy);
			InterpretationCompletedHeader = new SortHeaderModel(HandleOrderBy);
			MineralMapGeneratedHeader = new SortHeaderModel(HandleOrderBy);
			ProductStatusHeader = new SortHeaderModel(HandleOrderBy);
			ActiveDaysHeader = new SortHeaderModel(HandleOrderBy);
			DepthHeader = new SortHeaderModel(HandleOrderBy);
			ReportHeader = new SortHeaderModel(HandleOrderBy);

			// Maps each header to the key used to order boreholes. Most columns sort by their
			// data's SortBy value, while the active-days column sorts by CaptureDate.
			_columns = new Dictionary<SortHeaderModel, OrderByProperties<BoreholeDisplayModel>>()
			{
				{ NameHeader,                new OrderByProperties<BoreholeDisplayModel>(x => x.Name) },
				{ BoxCountHeader,            new OrderByProperties<BoreholeDisplayModel>(x => x.BoxData.SortBy) },
				{ BoxMaskHeader,             new OrderByProperties<BoreholeDisplayModel>(x => x.BoxMaskData.SortBy) },
				{ CoreMaskHeader,            new OrderByProperties<BoreholeDisplayModel>(x => x.CoreMaskData.SortBy) },
				{ DepthSegmentHeader,        new OrderByProperties<BoreholeDisplayModel>(x => x.DepthSegmentData.SortBy) },
				{ InterpretationReadyHeader, new OrderByProperties<BoreholeDisplayModel>(x => x.InterpretationReadyData.SortBy) },
				{ InterpretationEditedHeader, new OrderByProperties<BoreholeDisplayModel>(x => x.InterpretationEditedData.SortBy) },
				{ InterpretationCompletedHeader, new OrderByProperties<BoreholeDisplayModel>(x => x.InterpretationCompletedData.SortBy) },
				{ MineralMapGeneratedHeader, new OrderByProperties<BoreholeDisplayModel>(x => x.MineralMapsData.SortBy) },
				{ ProductStatusHeader,       new OrderByProperties<BoreholeDisplayModel>(x => x.ProductStatusData.SortBy) },
				{ ActiveDaysHeader,          new OrderByProperties<BoreholeDisplayModel>(x => x.CaptureDate) },
				{ DepthHeader,                new OrderByProperties<BoreholeDisplayModel>(x => x.DepthData.SortBy) },
				{ ReportHeader,              new OrderByProperties<BoreholeDisplayModel>(x => x.ReportData.SortBy) },
			};

			// CurrentSortHeader takes the first header that is not Unsorted. If every header were
			// unsorted it would return a default pair with a null Key, which OrderedBoreholes
			// dereferences, so the name header's OrderBy is run here at construction.
			NameHeader.OrderBy.Execute(null);
		}

		public override void Start()
		{
			base.Start();
			Dispatch(TelemetryActionCreator.StartScene("Project View"));
			// LoadViewModel's result is cast with as, so a failed load leaves the container null.
			// It is only added as a child when present.
			NavigationBarContainer = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<NavigationBarViewModel>(null, null), null) as NavigationBarViewModel;
			if (NavigationBarContainer != null)
			{
				AddChild(NavigationBarContainer);
			}
		}

		/// <summary>
		/// Invoked at the end of every RefreshBoreholes, after MatchingBoreholes has been rebuilt.
		/// </summary>
		public Action BoreholeFilterChanged { get; set; }

		private string _boreholeFilter;
		/// <summary>
		/// The same-value guard avoids a needless refresh. Tags are unselected before the refresh
		/// so that new search text starts without tag-added boreholes in the result.
		/// </summary>
		public string BoreholeFilter
		{
			get { return _boreholeFilter; }
			set
			{
				if (_boreholeFilter == value)
				{
					return;
				}

				_boreholeFilter = value;
				UnselectTags();
				RefreshBoreholes();
				RaisePropertyChanged(() => BoreholeFilter);
			}
		}

		/// <summary>
		/// Sets an empty string, which RefreshBoreholes treats as blank, so every borehole in
		/// Boreholes matches again.
		/// </summary>
		public ICommand ClearBoreholeFilterTextCommand => new MvxCommand(() => { BoreholeFilter = ""; });

		private void UnselectTags()
		{
			foreach (var tag in MatchingTags)
			{
				tag.Selected = false;
			}
		}

		/// <summary>
		/// Passed to every TagDisplayModel as its callback. It clears Selected on every other
		/// matching tag and leaves the chosen tag's own state as the tag set it, so at most one
		/// matching tag remains selected.
		/// </summary>
		private void SelectTag(TagDisplayModel selectedTag)
		{
			foreach (var tag in MatchingTags.Where(x => x != selectedTag))
			{
				tag.Selected = false;
			}

			RefreshBoreholes();
		}

		/// <summary>
		/// Rebuilds MatchingBoreholes from Boreholes in three steps: text matches, then the tag
		/// list, then boreholes from selected tags. For example, with filter 12, A12 matching, B7
		/// not matching and a selected tag listing B7, the result is {A12, B7}.
		/// </summary>
		private void RefreshBoreholes()
		{
			MatchingBoreholes.Clear();
			if (string.IsNullOrWhiteSpace(_boreholeFilter))
			{
				foreach (var boreholeDisplayModel in Boreholes)
				{
					MatchingBoreholes.Add(boreholeDisplayModel);
				}
			}
			else
			{
				foreach (var boreholeDisplayModel in Boreholes)
				{
					if (boreholeDisplayModel.Matches(_boreholeFilter))
						MatchingBoreholes.Add(boreholeDisplayModel);
				}
			}

			// Tags must be updated before AddBoreholesThatMatchTags, which reads Selected from
			// MatchingTags.
			UpdateMatchedTags();

			AddBoreholesThatMatchTags();

			// Change notifications come last so that listeners see the finished set. Raising
			// OrderedBoreholes makes its getter re-sort the new matches.
			BoreholeFilterChanged?.Invoke();
			RaisePropertyChanged(() => HasResults);
			RaisePropertyChanged(() => NoMatchingResults);
			RaisePropertyChanged(() => OrderedBoreholes);
		}

		/// <summary>
		/// Together these let UpdateMatchedTags skip work. It recomputes only when the filter text
		/// differs from the last checked text or when Update has rebuilt tags since then;
		/// UpdateMatchedTags consumes that flag.
		/// </summary>
		private string _lastFilterCheckString;
		private bool _tagChangesNotApplied;
		private void UpdateMatchedTags()
		{
			if (string.IsNullOrWhiteSpace(_boreholeFilter))
			{
				MatchingTags.Clear();
				RaisePropertyChanged(() => MatchingTags);
				return;
			}

			// Example: typing "qu" after "q" recomputes, and a state update that rebuilds tags
			// while "qu" is unchanged also recomputes through _tagChangesNotApplied.
			if (_lastFilterCheckString != _boreholeFilter || _tagChangesNotApplied)
			{
				_lastFilterCheckString = _boreholeFilter;
				_tagChangesNotApplied = false;

				// A ToList copy is iterated because removing items from MatchingTags while
				// enumerating it directly would throw.
				foreach (var tag in MatchingTags.ToList())
				{
					if (tag.Matches(_boreholeFilter) == false)
					{
						MatchingTags.Remove(tag);
					}
				}

				// Tags that still match keep their position, and newly matching tags are appended
				// in AllTags order. The Contains check prevents duplicates.
				foreach (var tag in AllTags)
				{
					if (tag.Matches(_boreholeFilter) && !MatchingTags.Contains(tag))
					{
						MatchingTags.Add(tag);
					}
				}
			}

			// Raised even when nothing was recomputed.
			RaisePropertyChanged(() => MatchingTags);
		}

		/// <summary>
		/// Only boreholes present in Boreholes, the current group, are added, so a tagged borehole
		/// in another group stays hidden. Ids with no matching borehole are skipped.
		/// </summary>
		private void AddBoreholesThatMatchTags()
		{
			foreach (var boreholeId in MatchingTags.Where(x => x.Selected).SelectMany(x => x.TaggedItems))
			{
				var borehole = Boreholes.FirstOrDefault(x => x._id == boreholeId);
				if (borehole != null)
				{
					MatchingBoreholes.Add(borehole);
				}
			}
		}

		public override void OnClose()
		{
			if (NavigationBarContainer != null)
			{
				RemoveChild(NavigationBarContainer);
				NavigationBarContainer = null;
			}

			// Closes the telemetry scene opened in Start, tagged with the current project name.
			Dispatch(TelemetryActionCreator.StopScene("Project View", new Dictionary<string, IComparable>
			{
				{ "Project", ProjectName },
			}));
			base.OnClose();
		}

		/// <summary>
		/// Used both as Loader's action and by Refresh. It requests the boreholes and the borehole
		/// groups of the current project.
		/// </summary>
		private void LoadBoreholes()
		{
			Dispatch(Components.ActionsCreator.LoadBoreholes(ProjectId));
			Dispatch(Components.ActionsCreator.LoadBoreholeGroups(ProjectId));
		}

		private bool _initialized;
		/// <summary>
		/// Guards the deep-link route in HandleNavigation so it runs once. It is reset in OnResume
		/// and when the target borehole is missing from state.
		/// </summary>
		private bool _didRoute;
		private ProjectState _projectState;

		private void Initialize(AppState state)
		{
			if (_initialized)
			{
				return;
			}

			_initialized = true;
		}

		/// <summary>
		/// The order matters. Navigation and project switching come first, the view model closes if
		/// the project is gone, boreholes are rebuilt before tags, and filtering runs after both.
		/// UpdateProperties must precede UpdatePermissions, which copies CanEditDepthPoint.
		/// </summary>
		protected override void Update(AppState state)
		{
			bool needsBhDataUpdate = false;
			Initialize(state);

			HandleNavigation(state);

			// A missing project id in navigation state means the project was left, so this view
			// model closes itself.
			if (state.NavigationState.ProjectId == null)
			{
				Close(this);
				return;
			}

			// A new project id clears the previous project's lists and restarts the borehole
			// loader before any state is read.
			if (ProjectId != state.NavigationState.ProjectId)
			{
				UpdateProject(state);
			}

			HandleEditingState(state);

			var ps = state.GetProject(ProjectId);

			if (ps == null)
			{
				Close(this);
				return;
			}

			UpdateProperties(state, ps);
			bool didChange;
			bool bhDataChanged;
			// didChange reports that display models or groups were rebuilt. bhDataChanged reports
			// that a box count or length changed, which feeds the statistics table.
			UpdateBoreholes(state, ps, out didChange, out bhDataChanged);

			// Tag rebuilds also count as a list change, so the filter is reapplied against the new
			// tags.
			bool tagChanges = UpdateTags(ps);
			// The flag is or-ed in so it survives until UpdateMatchedTags consumes it, even across
			// updates that do not refresh.
			_tagChangesNotApplied |= tagChanges;
			didChange |= tagChanges;

			if (didChange)
			{
				FilterAndRefreshBoreholes();
			}

			// Runs on every update once boreholes have arrived. The launch service receives this
			// object as its navigate-to-borehole handler.
			if (!ps.IsFetchingBoreholes && ps.Boreholes.Count > 0)
			{
				NavigateToBoreholeOnLaunch();
			}

			// The statistics table and product list are rebuilt only when borehole box counts or
			// lengths changed or project info has a new LastUpdated. If only the models changed,
			// display data alone is recomputed.
			if (bhDataChanged || DidChange(ps.ProjectInfo.LastUpdated, "projectInfo"))
			{
				BuildReport(ps);
				// The product dropdown lists each product as its alias then its sensor's title,
				// the form UpdateDisplayData matches a selection against.
				Products = new[] { "-- All Products --" }.Concat(ps.ProjectInfo.BoreholeInformation
					.SelectMany(x => x.Sensor.SelectMany(sensor => sensor.Products.Select(product => $"{product.AliasName} ({sensor.SensorTitle})")))).Distinct().ToList();
				RaisePropertyChanged(() => Products);
				UpdateDisplayData(ps);
			}
			else if (didChange)
				UpdateDisplayData(ps);

			UpdatePermissions(ps);

			UpdateCsvExport(ps);

			// Non-short-circuit | ensures every handler runs and refreshes its loader even when an
			// earlier one already returned true.
			needsBhDataUpdate |=
					HanleQAQCState(state, ps)
					| HandleCaptureState(ps)
					| HandleSpectralClassification(ps)
					| HandleMineralMapAvailability(ps)
					| HandleReportAvailability(ps)
					| HandleSpectralClassificationProducts(ps)
					;

			// Only one pass of property notifications is raised over all models, however many
			// handlers reported a change.
			if (needsBhDataUpdate)
				RaiseBoreholesChanged();
			RaisePropertyChanged(() => LoadersHasInfo);
			UpdateAdditionalOptions();
		}

		private void HandleNavigation(AppState state)
		{
			// If current page is opened and we refresh or close the app then reopen the app using a deep link
			// we shouldn't route to the page because it's already indicating as open. 
			// The only way we know that this is the case is that _didRoute value is false when we 
			// arrive here, which is the only way it is false right now.
			// Set _didRoute to true anyway so the current model doesn't try to route again without refreshing the app again.
			if (state.NavigationState.BoreholeId != null && !_didRoute)
			{
				_didRoute = true;
				ProjectState projectState = state.GetProject(state.NavigationState.ProjectId);

				if (projectState == null)
				{
					Close(this);
					return;
				}

				var borehole = state.GetBorehole(state.NavigationState.BoreholeId);

				if (borehole == null)
				{
					// Borehole doesn't exist.
					_didRoute = false;
					return;
				}

				// Opens the mosaic for the deep-linked borehole, with names taken from the store.
				ShowViewModel<Mosaic.MosaicViewModel>(new Mosaic.MosaicViewModel.BoxNavigation
				{
					ProjectName = projectState.Name,
					BoreholeName = borehole.Name,
					BoreholeId = borehole._id
				});
			}
		}

		/// <summary>
		/// Only the visible lists are emptied here. _allBoreholes is replaced by UpdateBoreholes
		/// once the new project's boreholes differ in count or fetch dates.
		/// </summary>
		private void UpdateProject(AppState state)
		{
			ProjectId = state.NavigationState.ProjectId;

			// Clear boreholes for previous project
			((Collection<BoreholeDisplayModel>)Boreholes).Clear();
			((Collection<BoreholeGroupDisplayModel>)BoreholeGroups).Clear();
			Loader.Start();
			RaisePropertyChanged(() => Boreholes);
			RaisePropertyChanged(() => HasResults);
			RaisePropertyChanged(() => BoreholeGroups);
		}

		/// <summary>
		/// Runs on every update, so the classification view is shown each time Update sees this
		/// editing state.
		/// </summary>
		private void HandleEditingState(AppState state)
		{
			if (state.NavigationState.CurrentlyEditing == NavigationState.EditingState.ProjectSpectralClassification)
			{
				ShowViewModel<ProjectSpectralClassification.ProjectSpectralClassificationBaseViewModel>();
			}
		}

		private void UpdateProperties(AppState state, ProjectState projectState)
		{
			// Reports can be exported only after the report status has downloaded and a permission
			// set exists. Either the share permission or the export-data permission is then
			// enough.
			CanExportReports = projectState.ProjectReportStatus.Downloaded() && projectState.PermissionSet != null
				? projectState.PermissionSet.CanShareReports || projectState.PermissionSet.CanExportData
				: false;
			ExportInfoAvailable = projectState.ProjectReportStatus.IsFetching && !CanExportReports;

			// These three flags come from project info: a non-empty error message, fetching
			// without a download, and a completed download.
			InfoDownloadFailed = !string.IsNullOrEmpty(projectState.ProjectInfo.ErrorMessage);
			InfoDownloading = projectState.ProjectInfo.IsFetching && !projectState.ProjectInfo.Downloaded();
			InfoAvailable = projectState.ProjectInfo.Downloaded();

			ProjectName = projectState.Name;
			// The id is overwritten from the project state on each update.
			ProjectId = projectState._id;
			CanEditDepthPoint = projectState.PermissionSet != null ? projectState.PermissionSet.CanEditDepthPoint : false;
			ProjectStatisticsEnabled = state.SettingsState.ProjectStatisticsEnabled;

			RaisePropertyChanged(() => CanExportReports);
			RaisePropertyChanged(() => ExportInfoAvailable);
			RaisePropertyChanged(() => InfoDownloadFailed);
			RaisePropertyChanged(() => InfoDownloading);
			RaisePropertyChanged(() => InfoAvailable);
			RaisePropertyChanged(() => ProjectName);
			RaisePropertyChanged(() => CanEditDepthPoint);
			RaisePropertyChanged(() => ProjectStatisticsEnabled);
		}

		/// <summary>
		/// With no boreholes, the loader mirrors fetching and error state, and it reports empty
		/// only when neither applies. Otherwise it decides whether to rebuild all display models
		/// and the group list, and it tracks box counts and lengths.
		/// </summary>
		private void UpdateBoreholes(AppState state, ProjectState projectState, out bool didChange, out bool bhDataChanged)
		{
			didChange = false;
			bhDataChanged = false;

			// A null Boreholes dictionary is treated as an empty list.
			var boreholes = (projectState.Boreholes?.Values.ToList()) ?? new List<BoreholeState>();

			if (boreholes.Count == 0)
			{
				Loader.IsLoading = projectState.IsFetchingBoreholes;
				Loader.ErrorMessage = projectState.ErrorMessage;
				Loader.IsEmpty = !Loader.IsLoading && !Loader.HasError;
				return;
			}
			Loader.IsEmpty = false;

			var boreholeGroups = projectState.BoreholeGroups?.VisibleGroups ?? Enumerable.Empty<IXTADOR.Shared.Services.ClientResources.DataTransferObjects.BoreholeGroups>();

			// The models are rebuilt when the count differs or any borehole has no model with its
			// id or has a different LastFetchDate. For example, one refetched borehole out of
			// three rebuilds all three.
			if (boreholes.Count != _allBoreholes.Count || boreholes.Any(bs =>
				{
					var displayModel = _allBoreholes.FirstOrDefault(dm => dm._id == bs._id);
					return displayModel == null || displayModel.LastFetchDate != bs.LastFetchDate;
				}))
			{
				_allBoreholes.Clear();

				foreach (var borehole in boreholes.OrderBy(x => x.Name))
				{
					var vm = new BoreholeDisplayModel(state, projectState, borehole);
					// A new model is given the current QAQC state right away, because
					// HanleQAQCState only pushes QAQC when its LastUpdated changes.
					var qaqcState = state.MaskingState.QualityAssurance.GetBoreholeQAQCState(ProjectId, borehole._id);
					if (qaqcState != null)
						vm.HandleBoxQAQCChanged(qaqcState);
					_allBoreholes.Add(vm);
				}

				Loader.IsLoading = false;
				Loader.ErrorMessage = null;

				didChange = true;
			}

			// BoreholeGroups is expected to hold the real groups plus the All group, so 2 visible
			// groups give 3 entries. Only the counts are compared, so a set of different groups of
			// the same size keeps the old models. When the groups drop to none, the list is
			// cleared and left empty.
			if (boreholeGroups.Count() != 0 || BoreholeGroups.Count != 0)
			{
				if (boreholeGroups.Count() + 1 != BoreholeGroups.Count)
				{
					((Collection<BoreholeGroupDisplayModel>)BoreholeGroups).Clear();

					if (boreholeGroups.Any())
					{
						((Collection<BoreholeGroupDisplayModel>)BoreholeGroups).Add(_allBoreholesGroup);

						foreach (var group in boreholeGroups)
						{
							((Collection<BoreholeGroupDisplayModel>)BoreholeGroups).Add(new BoreholeGroupDisplayModel(group, Filter));
						}
					}

					didChange = true;
				}
			}

			// Box counts and lengths are tracked separately from the model rebuild, so a box added
			// without a new fetch date still triggers the statistics table rebuild.
			foreach (var borehole in boreholes)
			{
				// check box numbers
				int boxNum = 0;
				// TryGetValue leaves 0 for an unseen id. A first-seen borehole with boxes
				// therefore counts as a change, while one with no boxes does not.
				_boxNumbers.TryGetValue(borehole._id, out boxNum);
				var curNum = borehole.Boxes?.Count ?? 0;

				if (boxNum != curNum)
				{
					bhDataChanged = true;
					_boxNumbers[borehole._id] = curNum;
				}

				// check length
				double boreholeLength = 0.0;
				_lengths.TryGetValue(borehole._id, out boreholeLength);
				// The subtraction uses nullable doubles, so a missing start or end depth gives
				// null, and that borehole's length is neither compared nor stored. For example,
				// depths 10 and 250.5 give 240.5.
				var curLength = borehole.EndDepth - borehole.StartDepth;
				if (curLength != null && boreholeLength != curLength)
				{
					bhDataChanged = true;
					_lengths[borehole._id] = (double)curLength;
				}
			}
		}

		private bool UpdateTags(ProjectState projectState)
		{
			bool changes = false;
			// Non-short-circuit | ensures all four sources refresh in one pass even when an
			// earlier one reports changes.
			changes |= UpdateReportTags(projectState) |
				UpdateMineralTags(projectState) |
				UpdateImageProductTags(projectState) |
				UpdateAnnotationTags(projectState);
			return changes;
		}

		private bool UpdateAnnotationTags(ProjectState projectState)
		{
			// Annotations are read from Store.State rather than through the project state. A
			// project without an annotation entry yields no tags and no change.
			var annotationState = Store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(projectState._id) ? Store.State.AnnotationState.ProjectAnnotationStates[projectState._id] : null;
			if (annotationState == null)
			{
				return false;
			}
			if (!DidChange(annotationState.LastUpdated, "annotationsChanged"))
			{
				return false;
			}

			foreach (var tag in _annotationTags)
			{
				AllTags.Remove(tag.Value);
			}

			_annotationTags.Clear();

			// Flattens every borehole's annotation group instances and drops null entries and
			// entries without an Instance.
			var annotationGroups = annotationState.BoreholeAnnotationStates.Values.SelectMany<BoreholeAnnotationState, KeyValuePair<string, AnnotationGroupInstanceState>>(x => x.AnnotationGroupInstanceStates).Where(x => x.Value?.Instance != null).Select(x => x.Value.Instance).ToList();

			// Users without annotate permission only get tags for published instances.
			if (!(projectState.PermissionSet?.CanAnnotate ?? false))
			{
				annotationGroups = annotationGroups.Where(x => x.HasPublished).ToList();
			}

			// One Log tag is built per annotation definition, listing the boreholes that have an
			// instance of it. A definition with no instances still gets a tag with no boreholes.
			foreach (var definition in annotationState.AnnotationGroupDefinitions)
			{
				var boreholeIds = annotationGroups.Where(x => x.AnnotationGroupId == definition._id).Select(x => x.BoreholeId);
				var tag = new TagDisplayModel(definition.Name, "Log", SelectTag, boreholeIds);
				AllTags.Add(tag);
				_annotationTags.Add(definition._id, tag);
			}

			return true;
		}

		private bool UpdateReportTags(ProjectState projectState)
		{
			if (!DidChange(projectState.ProjectReportStatus.LastUpdated, "reportsChanged"))
			{
				return false;
			}

			foreach (var tag in _reportTags)
			{
				AllTags.Remove(tag.Value);
			}

			_reportTags.Clear();

			// One Report tag is built per report product, collecting borehole ids from all of its
			// intervals. Null products are skipped, and null interval lists count as empty.
			foreach (var product in projectState.ProjectReportStatus.ProductDictionary ?? new Dictionary<string, ProjectReportProducts>())
			{
				if (product.Value != null)
				{
					var boreholeIds = (product.Value?.Intervals ?? new Dictionary<string, IEnumerable<BoreholeReportInfo>>()).SelectMany(x => x.Value ?? Enumerable.Empty<BoreholeReportInfo>()).Select(x => x.BoreholeId);
					var tag = new TagDisplayModel(product.Value?.Name ?? "Unknown Report", "Report", SelectTag, boreholeIds);
					AllTags.Add(tag);
					_reportTags.Add(product.Key, tag);
				}
			}

			return true;
		}

		/// <summary>
		/// Rebuilt whole when the project's mineral groups have a new LastUpdated. Each mineral
		/// becomes a Mineral tag listing the boreholes in its UsedBy entries, with null ids
		/// dropped.
		/// </summary>
		private bool UpdateMineralTags(ProjectState projectState)
		{
			if (!DidChange(projectState.SpectralClassification.ProjectMineralGroups.LastUpdated, "mineralsChanged"))
			{
				return false;
			}

			foreach (var tag in _mineralTags)
			{
				AllTags.Remove(tag);
			}

			_mineralTags.Clear();

			foreach (var mineral in projectState.SpectralClassification.ProjectMineralGroups?.Object ?? Enumerable.Empty<ProjectMineralGroup>())
			{
				if (mineral != null)
				{
					var boreholeIds = mineral?.UsedBy?.Select(x => x.BoreholeId).Where(id => id != null) ?? Enumerable.Empty<string>();
					// The label is the title followed by a short code, taken from ShortCode, then
					// Short_Code, then N/A. For example, title Quartz with ShortCode Qz gives
					// Quartz (Qz).
					var tag = new TagDisplayModel($"{mineral?.Title ?? "Unknown Mineral"} ({mineral?.ShortCode ?? mineral?.Short_Code ?? "N/A"})",
						"Mineral", SelectTag, boreholeIds);
					AllTags.Add(tag);
					_mineralTags.Add(tag);
				}
			}

			return true;
		}

		/// <summary>
		/// Updated incrementally rather than cleared: tags for products still present are kept and
		/// extended, new products get tags, and products no longer present lose theirs.
		/// </summary>
		private bool UpdateImageProductTags(ProjectState projectState)
		{
			// The change key is the latest image-product LastUpdated across all boreholes.
			if (!DidChange(projectState.Boreholes?.Values.Max(x => x.ImageProducts.LastUpdated), "imageProductos"))
			{
				return false;
			}

			// Starts as the list of every known product id. Each product found in state removes
			// its id, so whatever remains at the end has disappeared. For example, known P1 and P2
			// with P2 and P3 in state leave P1 to remove.
			var existing = _imageProductTags.Keys.ToList();

			foreach (var borehole in projectState.Boreholes?.Values ?? Enumerable.Empty<BoreholeState>())
			{
				var imageProductSensors = borehole.ImageProducts?.Sensors;

				// Walks from sensors to sections to subsections, treating any null level as empty.
				foreach (var product in imageProductSensors?.SelectMany(s => s?.Sections?.SelectMany(sec => sec?.SubSections ?? Enumerable.Empty<ImageProductSubSection>())
					?? Enumerable.Empty<ImageProductSubSection>()) ?? Enumerable.Empty<ImageProductSubSection>())
				{
					if (product != null && product.ProductId != null)
					{
						existing.Remove(product.ProductId);

						// A product seen in several boreholes gets one tag, and each further
						// borehole is added to it with AddTaggedItem.
						if (!_imageProductTags.ContainsKey(product.ProductId))
						{
							var tag = new Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.TagDisplayModel(product.AliasName ?? product.Name ?? "Unknown Image", "Image", SelectTag, null);
							tag.AddTaggedItem(borehole._id);
							AllTags.Add(tag);
							_imageProductTags.Add(product.ProductId, tag);
						}
						else
						{
							_imageProductTags[product.ProductId].AddTaggedItem(borehole._id);
						}
					}
				}
			}

			foreach (var product in existing)
			{
				var tag = _imageProductTags[product];
				_imageProductTags.Remove(product);
				AllTags.Remove(tag);
			}

			return true;
		}

		/// <summary>
		/// Filter must run before RefreshBoreholes, because the refresh reads Boreholes to build
		/// MatchingBoreholes.
		/// </summary>
		private void FilterAndRefreshBoreholes()
		{
			Filter(_selectedGroup);
			RaisePropertyChanged(() => Boreholes);
			RaisePropertyChanged(() => HasResults);
			RaisePropertyChanged(() => BoreholeGroups);
			RefreshBoreholes();
		}

		/// <summary>
		/// Sets the menu permissions from the project's permission set. Every permission is false
		/// when no set exists.
		/// </summary>
		private void UpdatePermissions(ProjectState projectState)
		{
			CanFilterBoreholes = projectState.PermissionSet != null ? projectState.PermissionSet.CanEditSpectralClassification : false;
			CanProjectMineralEdit = projectState.PermissionSet != null
				? projectState.PermissionSet.CanEditProjectMinerals || projectState.PermissionSet.CanEditSpectralClassification
				: false;
			// Copies CanEditDepthPoint, so UpdateProperties must have run first in the same
			// update.
			CanEditProjectSettings = CanEditDepthPoint;

			// IsTCUser is re-read only when the authentication expiry changes. A new value then
			// updates the detail columns and starts detail loading through the setter.
			if (DidChange(_authenticationContext.ExpireDate(), "AuthenticationContext.ExpireDate"))
			{
				IsTCUser = _authenticationContext.IsTCUser();
			}
			RaisePropertyChanged(() => CanExportReports);
			RaisePropertyChanged(() => CanEditProjectSettings);
			RaisePropertyChanged(() => HasProjectOptions);
			RaisePropertyChanged(() => CanFilterBoreholes);
			RaisePropertyChanged(() => CanProjectMineralEdit);
			RaisePropertyChanged(() => HasMoreOptions);
			RaisePropertyChanged(() => HasResults);
			RaisePropertyChanged(() => NoMatchingResults);
		}

		/// <summary>
		/// Both values depend on CurrentViewMode, IsTCUser and the loaders, so they are re-raised
		/// whenever any of these may have moved.
		/// </summary>
		private void UpdateAdditionalOptions()
		{
			RaisePropertyChanged(() => HasAdditionalOptions);
			RaisePropertyChanged(() => CanExportToCsv);
		}

		// true if update needed
		private bool HanleQAQCState(AppState state, ProjectState projectState)
		{
			// When the project QAQC state has a new LastUpdated, QAQC is pushed into every model
			// in _allBoreholes. Models without a borehole QAQC entry keep their previous data.
			bool needsUpdate = false;
			var qaqcState = state.MaskingState.QualityAssurance.GetOrCreateProjectQAQCStateUpdateObject(ProjectId);

			if (DidChange(qaqcState.LastUpdated($"{nameof(MaskingState)}.{nameof(state.MaskingState.QualityAssurance)}")))
			{
				needsUpdate = true;
				foreach (var boreholeVm in _allBoreholes)
				{
					var boreholeQAQCState = state.MaskingState.QualityAssurance.GetBoreholeQAQCState(ProjectId, boreholeVm.Borehole._id);
					if (boreholeQAQCState != null)
						boreholeVm.HandleBoxQAQCChanged(boreholeQAQCState);
				}
			}

			// The loader mirrors busy and error state on every update, whether or not anything
			// changed.
			QAQCLoader.IsLoading = qaqcState.IsBusy;
			QAQCLoader.ErrorMessage = qaqcState.ExceptionMessage();
			return needsUpdate;
		}

		// true if update needed
		private bool HandleCaptureState(ProjectState projectState)
		{
			// On a new capture LastUpdated, every model re-reads its capture date, and the loader
			// mirrors the capture state's busy and error flags.
			bool needsUpdate = false;
			var captureState = projectState.CaptureState;

			if (DidChange(captureState.LastUpdated($"{nameof(ProjectState)}.{nameof(projectState.CaptureState)}")))
			{
				needsUpdate = true;
				foreach (var boreholeVm in _allBoreholes)
				{
					boreholeVm.HandleCaptureDateChanged();
				}
			}

			CaptureLoader.IsLoading = captureState.IsBusy;
			CaptureLoader.ErrorMessage = captureState.ExceptionMessage();
			return needsUpdate;
		}

		// true if update needed
		private bool HandleSpectralClassification(ProjectState projectState)
		{
			// On new filter details, every model refreshes QAQC and classification, and their
			// classification sensors are collected into one distinct set.
			bool needsUpdate = false;
			var spectralClassificationState = projectState.SpectralClassification.FilterDetails;
			if (DidChange(spectralClassificationState.LastUpdated($"{nameof(ProjectState)}.{nameof(ProjectState.SpectralClassification)}.{nameof(projectState.SpectralClassification.FilterDetails)}")))
			{
				needsUpdate = true;
				// Sensors are compared by title through SensorTitleEqualityComparer, so two
				// classifications with the same sensor title count once.
				var sensors = new HashSet<IXTADOR.Shared.Services.ISensorTitle>(IXTADOR.Shared.Services.General.EqualityComparers.SensorTitleEqualityComparer.Instance);
				foreach (var boreholeVm in _allBoreholes)
				{
					boreholeVm.HandleBoreholeQaqcStateChanged();
					boreholeVm.HandleBoreholeSpectralClassificationChanged();
					var classifications = boreholeVm.InterpretationReadyData.Classifications;
					if (classifications != null)
					{
						foreach (var classification in classifications)
						{
							sensors.Add(classification);
						}
					}
				}

				var allSensors = sensors.ToList();

				// Every model receives the same list instance of all sensors found across the
				// project.
				_allBoreholes.ForEach(x => x.AllSensors = allSensors);
			}

			SpectralClassificationLoader.IsLoading = spectralClassificationState.IsBusy;
			SpectralClassificationLoader.ErrorMessage = spectralClassificationState.ExceptionMessage();
			return needsUpdate;
		}

		// true if update needed
		private bool HandleMineralMapAvailability(ProjectState projectState)
		{
			// On a new mineral map LastUpdated, every model re-reads its mineral map availability.
			bool needs = false;
			var mineralMapState = projectState.MineralMapState;
			if (DidChange(mineralMapState.LastUpdated($"{nameof(ProjectState)}.{nameof(ProjectState.MineralMapState)}")))
			{
				needs = true;
				foreach (var boreholeViewModel in _allBoreholes)
				{
					boreholeViewModel.HandleMineralMapAvailabilityChanged();
				}
			}

			MineralMapAvailabilityLoader.IsLoading = mineralMapState.IsBusy;
			MineralMapAvailabilityLoader.ErrorMessage = mineralMapState.ExceptionMessage();
			return needs;
		}

		// true if update needed
		private bool HandleReportAvailability(ProjectState projectState)
		{
			bool needsUpdate = false;
			var reportAvailabilityState = projectState.ReportAvailabilityState;
			if (DidChange(reportAvailabilityState.LastUpdated($"{nameof(ProjectState)}.{nameof(projectState.ReportAvailabilityState)}")))
			{
				needsUpdate = true;
				// Builds the union of all available reports keyed by GetKey, with the first
				// borehole to list a key winning. For example, A with R1 and R2 and B with R2 and
				// R3 give R1, R2 and R3, with R2 taken from A.
				var reportsDictionary = new Dictionary<string, ReportAvailabilityModel>();
				// Find all available reports
				foreach (var borehole in _allBoreholes)
				{
					if (borehole.ReportData?.AvailableReports != null && borehole.ReportData.AvailableReports.Any())
					{
						foreach (var report in borehole.ReportData.AvailableReports)
						{
							if (!reportsDictionary.ContainsKey(report.GetKey()))
								reportsDictionary[report.GetKey()] = report;
						}
					}
				}

				// Every model gets the same Values collection of the union before it recomputes
				// its report data.
				foreach (var borehole in _allBoreholes)
				{
					borehole.ReportData.MaxAvailableReports = reportsDictionary.Values;
					borehole.HandleReportAvailabilityChanged();
				}

			}
			ReportAvailabilityLoader.IsLoading = reportAvailabilityState.IsBusy;
			ReportAvailabilityLoader.ErrorMessage = reportAvailabilityState.ExceptionMessage();
			return needsUpdate;
		}

		// true if update needed
		private bool HandleSpectralClassificationProducts(ProjectState projectState)
		{
			bool needsUpdate = false;
			var productStatusState = projectState.SpectralClassification.ProductStatus;
			if (DidChange(productStatusState.LastUpdated($"{nameof(ProjectState)}.{nameof(ProjectState.SpectralClassification)}.{nameof(projectState.SpectralClassification.ProductStatus)}")))
			{
				needsUpdate = true;
				// Keyed by sensor title and group title joined with " - ", with the first status
				// seen for a key kept. HandleProductStatusChanged runs on each model before its
				// statuses are read.
				var maxProductStatus = new Dictionary<string, ClassificationProductStatus>();
				//find all unique SpectralClassifications
				foreach (var borehole in _allBoreholes)
				{
					borehole.HandleProductStatusChanged();
					borehole.Borehole.SpectralClassification.ProductState.Object
						.Where(status => !maxProductStatus.ContainsKey(status.SensorTitle + " - " + status.ClassificationGroup.GROUPTITLE))
						.ToList()
						.ForEach(status => { maxProductStatus[status.SensorTitle + " - " + status.ClassificationGroup.GROUPTITLE] = status; });
				}

				var maxProducts = maxProductStatus.Values.ToList();

				// Every model receives the same list of unique product statuses.
				_allBoreholes.ForEach(borehole => { borehole.ProductStatusData.MaxProducts = maxProducts; });
			}

			SpectralClassificationProductLoader.IsLoading = productStatusState.IsBusy;
			SpectralClassificationProductLoader.ErrorMessage = productStatusState.ExceptionMessage();
			return needsUpdate;
		}

		/// <summary>
		/// Covers all of _allBoreholes, including models outside the selected group.
		/// </summary>
		private void RaiseBoreholesChanged()
		{
			foreach (var boreholeVm in _allBoreholes)
			{
				boreholeVm.RaiseAllPropertiesChanged();
			}
		}

		private void NavigateToBoreholeOnLaunch()
		{
			_applicationLaunchService.NavigateToBorehole(this);
		}

		private BoreholeGroupDisplayModel _selectedGroup = null;
		/// <summary>
		/// Filter assigns _selectedGroup itself and RefreshBoreholes then rebuilds the matches. No
		/// sort runs here, so Boreholes follows _allBoreholes name order until SortBoreholes next
		/// runs.
		/// </summary>
		public BoreholeGroupDisplayModel SelectedGroup
		{
			get { return _selectedGroup; }
			set
			{
				if (_selectedGroup == value)
				{
					return;
				}

				Filter(value);
				RefreshBoreholes();

				RaisePropertyChanged(() => SelectedGroup);
			}
		}

		/// <summary>
		/// Rebuilds Boreholes from _allBoreholes. A null group and the All group keep every
		/// borehole; any other group keeps boreholes whose id appears in its Boreholes list.
		/// </summary>
		private void Filter(BoreholeGroupDisplayModel filterGroup)
		{
			_selectedGroup = filterGroup;

			((Collection<BoreholeDisplayModel>)Boreholes).Clear();

			foreach (var borehole in this._allBoreholes)
			{
				if (_selectedGroup == null || _selectedGroup == _allBoreholesGroup || _selectedGroup.Group.Boreholes.Any(x => x.boreholeId == borehole.Borehole._id))
				{
					((Collection<BoreholeDisplayModel>)Boreholes).Add(borehole);
				}
			}
		}

		/// <summary>
		/// Shows the project edit view as a dialog. If loading the view model fails, nothing is
		/// shown.
		/// </summary>
		private void ShowEditView()
		{
			var viewModel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(EditProjectViewModel), null, null), null) as EditProjectViewModel;

			if (viewModel == null)
			{
				return;
			}

			var presentationHint = new MvxDialogHint(viewModel);
			ChangePresentation(presentationHint);
		}

		/// <summary>
		/// Closes the options menu, loads the workspace information view model, sets the workspace
		/// and shows it as a dialog, or shows nothing if loading fails.
		/// </summary>
		private void ViewInfo(WorkspaceDTO workspace)
		{
			IsMoreOptionsOpen = false;

			var informationVM = _viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(WorkspaceInformationViewModel), null, null), null) as WorkspaceInformationViewModel;

			if (informationVM == null)
			{
				return;
			}

			informationVM.SelectedWorkspace = workspace;
			MvxDialogHint presentationHint = new MvxDialogHint(informationVM);
			ChangePresentation(presentationHint);
		}

		public override void OnResume()
		{
			_didRoute = false; // reset routing incase the user selects another borehole and goes back to the original one, we should route.
			base.OnResume();
			// Forwarded only to models in Boreholes, the current group, not to the whole of
			// _allBoreholes.
			foreach (var borehile in this.Boreholes)
			{
				borehile.OnResume();
			}
		}

		private bool _showStats;
		/// <summary>
		/// Rows holds the statistics table line by line, and Columns holds the same cells column by
		/// column. BuildReport always adds a header and a total row, so once it has run Rows.Count
		/// is at least 2.
		/// </summary>
		public List<Row> Rows { get; set; }
		public List<Column> Columns { get; set; }
		public bool ShowStats { get { return Rows != null && Rows.Count > 1 && _showStats; } }

		public bool CanExportStats { get { return Columns != null && Columns.Count > 1 && _showStats; } }

		/// <summary>
		/// Toggles the statistics panel. The panel is only shown once BuildReport has filled Rows.
		/// </summary>
		private void ViewStats()
		{
			_showStats = !_showStats;
			RaisePropertyChanged(() => ShowStats);
		}

		/// <summary>
		/// Dispatches a detail reload for each borehole in the current group and then refetches
		/// project info. When ProjectInfo.LastUpdated changes, Update rebuilds the statistics table
		/// and the product list.
		/// </summary>
		private void DownloadDetails()
		{
			// retrigger load of page
			foreach (var bh in this.Boreholes)
			{
				Dispatch(Mosaic.ActionsCreator.LoadBoreholeDetails(ProjectId, bh.Borehole._id, null));
			}

			// retrigger project info fetch
			Dispatch(new FetchProjectInformation(ProjectId, Mvx.Resolve<IProjectReadModel>()));
		}

		/// <summary>
		/// Builds the statistics table: a header, one line per borehole (depths, length, boxes and
		/// products) and a total line. Rows hold it line by line for display, Columns hold the same
		/// cells column by column for export.
		/// </summary>
		private void BuildReport(ProjectState projectState)
		{
			var information = projectState.ProjectInfo.BoreholeInformation ?? Enumerable.Empty<BoreholeInformation>();
			var rows = new List<Row>
			{
				new Row { Cells = new List<Cell> { new Cell("Borehole", true), new Cell("Start Depth", true), new Cell("End Depth", true), new Cell("Length", true), new Cell("Boxes", true), new Cell("Products", true) } }
			};

			double totalLength = 0;
			int totalBoxes = 0;
			int totalProducts = 0;
			foreach (var borehole in (projectState.Boreholes?.Values ?? Enumerable.Empty<BoreholeState>()).OrderBy(x => x.Name))
			{
				// Null when either depth is missing. The total counts such a length as 0.
				var length = borehole.EndDepth - borehole.StartDepth;
				var boxes = borehole.Boxes?.Count ?? 0;
				// Sums product counts across every sensor and product listed for this borehole in
				// project info. A borehole absent from project info shows 0.
				var products = information.Where(x => x.BoreholeId == borehole._id)
					.SelectMany(x => x.Sensor ?? Enumerable.Empty<SensorInfo>())
					.SelectMany(x => x.Products ?? Enumerable.Empty<ProductInfo>())
					.Sum(x => x.ProductCount);

				// Example: lengths 100 and null with 5 and 3 boxes give a Total row of 100 and 8
				// boxes.
				totalLength += length ?? 0;
				totalBoxes += boxes;
				totalProducts += products;

				// A borehole missing either depth has no length, which is shown in red.
				rows.Add(new Row { Cells = new List<Cell> { new Cell(borehole.Name, true), new Cell(borehole.StartDepth?.ToString("0.##") ?? ""), new Cell(borehole.EndDepth?.ToString("0.##") ?? ""), new Cell(length?.ToString("0.##") ?? "", false, length == null), new Cell(boxes.ToString()), new Cell(products.ToString()) } });
			}

			// The format 0.## keeps at most two decimals and drops trailing zeros, so 12.5 shows
			// as 12.5 and 12.0 as 12.
			rows.Add(new Row { Cells = new List<Cell> { new Cell("Total", true), new Cell(""), new Cell(""), new Cell(totalLength.ToString("0.##")), new Cell(totalBoxes.ToString()), new Cell(totalProducts.ToString()) } });

			Rows = rows;
			// Transposes the rows: with 6 header cells and n boreholes there are 6 columns of n+2
			// cells each, sharing the same Cell objects as Rows.
			Columns = Enumerable.Range(0, rows[0].Cells.Count).Select(i => new Column { Cells = rows.Select(r => r.Cells[i]).ToList() }).ToList();

			RaisePropertyChanged(() => Rows);
			RaisePropertyChanged(() => Columns);
			RaisePropertyChanged(() => ShowStats);
			RaisePropertyChanged(() => CanExportStats);
		}

		/// <summary>
		/// Exports the column-wise cells built by BuildReport.
		/// </summary>
		private void ExportStats()
		{
			Dispatch(new ExportProjectStatistics(ProjectId, Mvx.Resolve<IProjectStatisticsExporter>(), Columns));
		}

		private void ExportReports()
		{
			IsMoreOptionsOpen = false;

			// Rechecked here because the command has no CanExecute guard.
			if (!CanExportReports)
			{
				return;
			}

			var viewModel = Mvx.Resolve<ProjectExportViewModel>();
			viewModel.Setup(ProjectId);
			ShowDialog(viewModel);
		}

		/// <summary>
		/// All three conditions must hold: no loader reporting info, the details view, and
		/// IsTCUser.
		/// </summary>
		public bool CanExportToCsv
		{
			get
			{
				return !LoadersHasInfo && CurrentViewMode == ViewMode.DetailsView && IsTCUser;
			}
		}

		/// <summary>
		/// Starts the CSV loader, whose action is ExportBoreholeDetailsAsCsv. UpdateCsvExport later
		/// mirrors the export status into that loader.
		/// </summary>
		private void ExportToCsvCommandHandler()
		{
			IsViewOptionsOpen = false;
			BoreholeDetailsCsvExportLoader.Start();
		}

		private void ExportBoreholeDetailsAsCsv()
		{
			// Exports Boreholes, the current group in its sort order, not the filtered or
			// column-sorted lists.
			Dispatch(new ExportBoreholeDataToCsv(ProjectId, Boreholes.ToList(), Mvx.Resolve<IMvxFileStore>(), Mvx.Resolve<IEnvironment>()));
		}

		private void UpdateCsvExport(ProjectState projectState)
		{
			var state = projectState.ExportBoreholeDetailsAsCsvStatus;
			// The loader is updated only when the export status reports a new change.
			if (!DidChange(state.LastStatusChange(nameof(projectState.ExportBoreholeDetailsAsCsvStatus))))
			{
				return;
			}

			BoreholeDetailsCsvExportLoader.IsLoading = state.IsBusy;
			BoreholeDetailsCsvExportLoader.ErrorMessage = state.Exception?.Message;
			RaisePropertyChanged(() => LoadersHasInfo);
		}

		public bool CanFilterBoreholes { get; private set; }
		private void FilterBoreholes()
		{
			IsMoreOptionsOpen = false;
			// The dialog is built directly with the current boreholes, statistics columns and
			// flags, and it is started before it is shown.
			var viewModel = new BoreholeFinderFilterDialogViewModel(ProjectId, Dispatch, Boreholes, Columns, ShowStats, ProjectStatisticsEnabled, Mvx.Resolve<ILockRetriever>());
			viewModel.Start();
			ShowDialog(viewModel);
		}

		private void NavigateToProjectSpectralClassification()
		{
			IsMoreOptionsOpen = false;
			Dispatch(new NavigateToProjectSpectralClassificationMessage(ProjectId));
		}

		/// <summary>
		/// Built in Update, with -- All Products -- first and then each distinct product label.
		/// </summary>
		public List<string> Products { get; set; }

		private SortOption _selectedSortOption;
		/// <summary>
		/// The guard skips the reorder when the same option is chosen again.
		/// </summary>
		public SortOption SelectedSortOption
		{
			get { return _selectedSortOption; }
			set
			{
				if (_selectedSortOption == value)
				{
					return;
				}

				_selectedSortOption = value;
				SortBoreholes();
				RaisePropertyChanged(() => SelectedSortOption);
			}
		}

		private string _selectedProducts;
		public string SelectedProduct
		{
			get { return _selectedProducts; }
			set
			{
				_selectedProducts = value;
				// Recomputes counts against the last project state that UpdateDisplayData saw,
				// because this setter has no state of its own.
				UpdateDisplayData(_lastUsedState);
				RaisePropertyChanged(() => SelectedProduct);
			}
		}

		private ProjectState _lastUsedState;
		/// <summary>
		/// Sets each model's Count and Date from project info for the selected product, then
		/// reorders. Boreholes without project info keep their previous values.
		/// </summary>
		private void UpdateDisplayData(ProjectState state)
		{
			_lastUsedState = state; // cache old state for when the user changes the products from the dropdown
			foreach (var borehole in _allBoreholes)
			{
				string selection;
				string bhId = borehole.Borehole._id;

				// Matched by borehole id.
				var bhInfo = state.ProjectInfo.BoreholeInformation.FirstOrDefault(x => x.BoreholeId == bhId);
				if (bhInfo != null)
				{
					selection = _selectedProducts ?? "-- All Products --";
					if (selection == "-- All Products --")
					{
						int selectionCount = 0;

						// Example: a sensor with product counts 2 and 3 plus a sensor with count 1
						// gives 6, dated by the borehole's LastModifiedDate.
						foreach (var sensor in bhInfo.Sensor)
						{
							selectionCount += sensor.Products.Sum(x => x.ProductCount);
						}

						borehole.Count = selectionCount;
						borehole.Date = bhInfo.LastModifiedDate;
					}
					else
					{
						borehole.Count = 0;
						borehole.Date = default(DateTime);
						// When several sensors match the selection, the last one holding a
						// matching product sets the values.
						foreach (var sensor in bhInfo.Sensor)
						{
							// A specific selection matches by substring. The sensor title must
							// occur in the selection and the product's alias must start it. A
							// borehole with no such product shows 0 and no date.
							if (selection.Contains(sensor.SensorTitle))
							{
								// The first product in the sensor's order whose alias is a prefix
								// of the selection wins.
								var product = sensor.Products.FirstOrDefault(x => selection.StartsWith(x.AliasName));
								if (product != null)
								{
									borehole.Count = product.ProductCount;
									borehole.Date = product.LastModifiedDate;
								}
							}
						}
					}
				}
			}

			// Reordering here keeps Recent and Most Products in line with the new dates and
			// counts.
			SortBoreholes();
		}

		/// <summary>
		/// Reorders Boreholes, the current group, in place. Recent and Most Products sort
		/// descending with grouping off, and Alphabetical sorts ascending with grouping on.
		/// </summary>
		private void SortBoreholes()
		{
			// A snapshot is taken before Clear, because the collection is emptied and refilled.
			var boreholeDisplayModels = Boreholes.ToList();

			// LINQ ordering is stable, so boreholes with equal dates or counts keep their current
			// relative order.
			if (_selectedSortOption == _recentSort)
			{
				Boreholes.Clear();
				foreach (var boreholeDisplayModel in boreholeDisplayModels.OrderByDescending(x => x.Date))
				{
					boreholeDisplayModel.GroupingOff();

					Boreholes.Add(boreholeDisplayModel);
				}
			}
			else if (_selectedSortOption == _productSort)
			{
				Boreholes.Clear();
				foreach (var boreholeDisplayModel in boreholeDisplayModels.OrderByDescending(x => x.Count))
				{
					boreholeDisplayModel.GroupingOff();
					Boreholes.Add(boreholeDisplayModel);
				}
			}
			else if (_selectedSortOption == _alphabeticalSort)
			{
				Boreholes.Clear();
				foreach (var boreholeDisplayModel in boreholeDisplayModels.OrderBy(x => x.Name))
				{
					boreholeDisplayModel.GroupingOn();
					Boreholes.Add(boreholeDisplayModel);
				}
			}
		}

		private void SelectBorehole(string projectId, string boreholeId)
		{
			Dispatch(Components.ActionsCreator.SelectBorehole(projectId, boreholeId));
		}

		public ICommand RefreshCommand { get { return new MvxCommand(Refresh); } }

		/// <summary>
		/// Always reloads boreholes and groups. Detail data is reloaded with force only in the
		/// details view, and each load still checks IsTCUser itself.
		/// </summary>
		private void Refresh()
		{
			LoadBoreholes();
			if (CurrentViewMode == ViewMode.DetailsView)
			{
				LoadDetailsViewData(force: true);
				LoadCaputureDetailsViewData(force: true);
				LoadSpectralClassification(force: true);
				LoadMineralMapAvailability(force: true);
				LoadReportAvailability(force: true);
				LoadSpectralClassificationProducts(force: true);
			}
			IsViewOptionsOpen = false;
		}

		private bool isViewOptionsOpen = false;
		public bool IsViewOptionsOpen
		{
			get
			{
				return isViewOptionsOpen;
			}
			set
			{
				isViewOptionsOpen = value;
				RaisePropertyChanged(() => IsViewOptionsOpen);
			}
		}

		/// <summary>
		/// The wrapped list is the initial view, so no detail data is requested until the details
		/// view is shown.
		/// </summary>
		private ViewMode _currentViewMode = ViewMode.WrappedList;

		public ICommand ShowWrappedListCommand { get { return new MvxCommand(ShowWrappedList); } }

		public ICommand ShowDetailsViewCommand { get { return new MvxCommand(ShowDetailsView); } }

		private void ShowWrappedList()
		{
			CurrentViewMode = ViewMode.WrappedList;
			IsViewOptionsOpen = false;
		}

		/// <summary>
		/// Raising OrderedBoreholes makes its getter sort the current matches for the table that is
		/// now shown.
		/// </summary>
		private void ShowDetailsView()
		{
			CurrentViewMode = ViewMode.DetailsView;
			IsViewOptionsOpen = false;
			RaisePropertyChanged(() => OrderedBoreholes);
			LoadDetails();
		}

		/// <summary>
		/// Called both when the details view opens and when IsTCUser becomes true, so detail
		/// loading starts once both conditions hold.
		/// </summary>
		private void LoadDetails()
		{
			if (CurrentViewMode != ViewMode.DetailsView || !IsTCUser) return;

			QAQCLoader.Start();
			CaptureLoader.Start();
			SpectralClassificationLoader.Start();
			MineralMapAvailabilityLoader.Start();
			ReportAvailabilityLoader.Start();
			SpectralClassificationProductLoader.Start();
		}

		/// <summary>
		/// Each load method checks IsTCUser itself, because the loaders and Refresh call it
		/// directly.
		/// </summary>
		private void LoadDetailsViewData(bool force)
		{
			if (IsTCUser)
			{
				Dispatch(Masking.QualityAssurance.Actions.ActionCreator.LoadQualityAssuranceForProject(ProjectId, force));
			}
		}

		private void LoadCaputureDetailsViewData(bool force)
		{
			if (IsTCUser)
			{
				Dispatch(Actions.ActionCreator.CaptureDetails(ProjectId, force));
			}
		}

		private void LoadSpectralClassification(bool force)
		{
			if (IsTCUser)
			{
				Dispatch(ProjectSpectralClassification.Actions.ActionCreator.FetchClassificationMappingsForAllBoreholes(ProjectId));
			}
		}

		private void LoadMineralMapAvailability(bool force)
		{
			if (IsTCUser)
			{
				Dispatch(Actions.ActionCreator.FetchProjectMineralMapAvailability(ProjectId, force));
			}
		}

		private void LoadReportAvailability(bool force)
		{
			if (IsTCUser)
			{
				Dispatch(Actions.ActionCreator.FetchProjectReportAvailability(ProjectId, force));
			}
		}

		private void LoadSpectralClassificationProducts(bool force)
		{
			if (IsTCUser)
			{
				Dispatch(ProjectSpectralClassification.Actions.ActionCreator.FetchProjectSpectralClassificationProductStatus(ProjectId, force, true));
			}
		}

		/// <summary>
		/// The setter has no equality guard. It re-raises the additional options because
		/// CanExportToCsv depends on the view mode.
		/// </summary>
		public ViewMode CurrentViewMode
		{
			get { return _currentViewMode; }
			set
			{
				_currentViewMode = value;
				RaisePropertyChanged(() => CurrentViewMode);
				UpdateAdditionalOptions();
			}
		}

		/// <summary>
		/// The getter sorts MatchingBoreholes by the active header in the direction that header
		/// reports. It refills the shared collection only when the order differs and always returns
		/// that same instance.
		/// </summary>
		public IEnumerable<BoreholeDisplayModel> OrderedBoreholes
		{
			get
			{
				IOrderedEnumerable<BoreholeDisplayModel> orderedBoreholes = null;
				if (CurrentSortHeader.Key.IsDescending)
				{
					orderedBoreholes = MatchingBoreholes.OrderByDescending(SortBoreholesBasedOnCurrentSortHeader);
				}
				else
				{
					orderedBoreholes = MatchingBoreholes.OrderBy(SortBoreholesBasedOnCurrentSortHeader);
				}

				// For example, if the name header is descending and matches are A, C and B, the
				// result is C, B, A, and it is refilled only if it was not already in that order.
				if (_orderedBoreholes.ShouldUpdateOrder(orderedBoreholes))
				{
					_orderedBoreholes.CleanAndAddRange(orderedBoreholes);
				}

				return _orderedBoreholes;
			}
		}

		/// <summary>
		/// The key is returned as object, so LINQ compares keys with the default object comparer.
		/// Each column's keys must therefore be mutually comparable.
		/// </summary>
		private object SortBoreholesBasedOnCurrentSortHeader(BoreholeDisplayModel model)
		{
			return CurrentSortHeader.Value.SortProperty.Invoke(model);
		}

		public KeyValuePair<SortHeaderModel, OrderByProperties<BoreholeDisplayModel>> CurrentSortHeader
		{
			get
			{
				// Dictionary enumeration order decides ties, but HandleOrderBy keeps at most one
				// header sorted.
				return _columns.FirstOrDefault(x => !x.Key.Unsorted);
			}
		}

		private Dictionary<SortHeaderModel, OrderByProperties<BoreholeDisplayModel>> _columns;

		public SortHeaderModel NameHeader { get; }

		public SortHeaderModel BoxCountHeader { get; }

		public SortHeaderModel BoxMaskHeader { get; }

		public SortHeaderModel CoreMaskHeader { get; }

		public SortHeaderModel DepthSegmentHeader { get; }

		public SortHeaderModel InterpretationReadyHeader { get; }

		public SortHeaderModel InterpretationEditedHeader { get; }

		public SortHeaderModel InterpretationCompletedHeader { get; }

		public SortHeaderModel MineralMapGeneratedHeader { get; }

		public SortHeaderModel ProductStatusHeader { get; }

		public SortHeaderModel ActiveDaysHeader { get; }

		public SortHeaderModel DepthHeader { get; }

		public SortHeaderModel ReportHeader { get; }

		/// <summary>
		/// Clears every header except the given one, so the given header's sort state stays as its
		/// own command set it.
		/// </summary>
		private void ClearAllSortHeadersExcept(SortHeaderModel sort)
		{
			_columns.ForEach(x =>
			{
				if (x.Key != sort)
				{
					x.Key.Clear();
				}
			});
		}

		/// <summary>
		/// The direction is read later from the header's IsDescending in OrderedBoreholes, not from
		/// the ascending argument.
		/// </summary>
		private void HandleOrderBy(SortHeaderModel sender, bool ascending)
		{
			ClearAllSortHeadersExcept(sender);
			RaisePropertyChanged(() => OrderedBoreholes);
		}

		/// <summary>
		/// Visibility flags for the detail-view columns. By default only name and box count are
		/// shown, and UpdateDetailViewColums sets the rest when IsTCUser changes.
		/// </summary>
		private bool _showName = true;
		public bool ShowName { get { return _showName; } set { _showName = value; RaisePropertyChanged(() => ShowName); } }

		private bool _showBoxCount = true;
		public bool ShowBoxCount { get { return _showBoxCount; } set { _showBoxCount = value; RaisePropertyChanged(() => ShowBoxCount); } }

		private bool _showBoxMask;
		public bool ShowBoxMask { get { return _showBoxMask; } set { _showBoxMask = value; RaisePropertyChanged(() => ShowBoxMask); } }

		private bool _showCoreMask;
		public bool ShowCoreMask { get { return _showCoreMask; } set { _showCoreMask = value; RaisePropertyChanged(() => ShowCoreMask); } }

		private bool _showInterpretationReady;
		public bool ShowInterpretationEdited { get { return _showInterpretationEdited; } set { _showInterpretationEdited = value; RaisePropertyChanged(() => ShowInterpretationEdited); } }

		private bool _showInterpretationEdited;
		public bool ShowInterpretationReady { get { return _showInterpretationReady; } set { _showInterpretationReady = value; RaisePropertyChanged(() => ShowInterpretationReady); } }

		private bool _showDepthSegment;
		public bool ShowDepthSegment { get { return _showDepthSegment; } set { _showDepthSegment = value; RaisePropertyChanged(() => ShowDepthSegment); } }

		private bool _showInterpretationCompleted;
		public bool ShowInterpretationCompleted { get { return _showInterpretationCompleted; } set { _showInterpretationCompleted = value; RaisePropertyChanged(() => ShowInterpretationCompleted); } }

		private bool _showMineralMapGenerated;
		public bool ShowMineralMapGenerated { get { return _showMineralMapGenerated; } set { _showMineralMapGenerated = value; RaisePropertyChanged(() => ShowMineralMapGenerated); } }

		private bool _showActiveDays = false;
		public bool ShowActiveDays { get { return _showActiveDays; } set { _showActiveDays = value; RaisePropertyChanged(() => ShowActiveDays); } }

		private bool _showReportCount = false;
		public bool ShowReportCount { get { return _showReportCount; } set { _showReportCount = value; RaisePropertyChanged(() => ShowReportCount); } }

		private bool _showProductStatus = false;
		public bool ShowProductStatus { get { return _showProductStatus; } set { _showProductStatus = value; RaisePropertyChanged(() => ShowProductStatus); } }

		private bool _isTCUser = false;
		public bool IsTCUser
		{
			get { return _isTCUser; }
			// The guard skips work when the value is unchanged. A change updates column visibility
			// and, in the details view, starts detail loading.
			set { if (_isTCUser == value) return; _isTCUser = value; UpdateDetailViewColums(); LoadDetails(); }
		}

		/// <summary>
		/// Turns on every detail column when IsTCUser is true. Otherwise it keeps only name and box
		/// count.
		/// </summary>
		private void UpdateDetailViewColums()
		{
			if (IsTCUser)
			{
				ShowName = true;
				ShowBoxCount = true;

				ShowBoxMask = true;
				ShowCoreMask = true;

				ShowInterpretationReady = true;
				ShowInterpretationEdited = true;
				ShowDepthSegment = true;
				ShowInterpretationCompleted = true;
				ShowMineralMapGenerated = true;
				ShowActiveDays = true;
				ShowReportCount = true;
				ShowProductStatus = true;
			}
			else
			{
				ShowName = true;
				ShowBoxCount = true;

				ShowBoxMask = false;
				ShowCoreMask = false;
				ShowInterpretationReady = false;
				ShowInterpretationEdited = false;
				ShowDepthSegment = false;
				ShowInterpretationCompleted = false;
				ShowMineralMapGenerated = false;
				ShowActiveDays = false;
				ShowReportCount = false;
				ShowProductStatus = false;
			}
		}
	}
}
