/*
 * Drives a screen for managing one borehole's reports from a Redux-style store of AppState. Each
 * store Update looks up the project and borehole by the ids stored in Init and closes the screen
 * if either is gone. Otherwise it fills the headers once, then rebuilds the imported report list
 * and the report interval list only when their change markers move. Two LoaderViewModels mirror
 * the fetch and error state of the interval settings and grouped settings, and both are started
 * again whenever the manage-interval permission flips. Commands dispatch delete actions or open
 * dialogs through the view model loader, and OnResume asks the store to load external report
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Components.ReportManagement.DisplayModels;
using Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using MvvmCross.Plugins.File;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ReportManagement
{
	public class ManageReportsViewModel : MvxComponent<AppState>
	{
		/// <summary>
		/// Builds the interval wizard and edit dialogs on demand, so each dialog gets its own view
		/// model and bundle.
		/// </summary>
		private readonly IMvxViewModelLoader _viewModelLoader;
		/// <summary>
		/// Not used here directly; it is passed into every DeleteImportedReport action this screen
		/// dispatches.
		/// </summary>
		private readonly IMvxFileStore _fileStore;
		private LoaderViewModel _reportIntervalLoader;
		private LoaderViewModel _groupedReportIntervalSettingsLoader;

		public ManageReportsViewModel( IStore<AppState> store, IMvxFileStore fileStore, IMvxViewModelLoader viewModelLoader  )
			: base( store )
		{
			_fileStore = fileStore;
			_viewModelLoader = viewModelLoader;
			// Each loader is handed a download method. Both download methods dispatch only when
			// CanAddReportInterval is true, so without the permission they do nothing.
			ReportIntervalLoader = new LoaderViewModel( DownloadReportIntervals )
			{
				LoadingMessage = "Loading report intervals..."
			};
			GroupedReportIntervalSettingsLoader = new LoaderViewModel( DownloadGroupedReportIntervalSettings )
			{
				LoadingMessage = "Loading report intervals status..."
			};
		}

		public LoaderViewModel ReportIntervalLoader
		{
			get { return _reportIntervalLoader; }
			private set
			{
				if ( Equals( _reportIntervalLoader, value ) )
				{
					return;
				}
				_reportIntervalLoader = value;
				// HasNoReportIntervals reads the loader's HasInfo, so replacing the loader can
				// change it as well.
				RaisePropertyChanged( () => HasNoReportIntervals );
				RaisePropertyChanged( () => ReportIntervalLoader );
			}
		}

		public LoaderViewModel GroupedReportIntervalSettingsLoader
		{
			get { return _groupedReportIntervalSettingsLoader; }
			private set
			{
				if ( Equals( _groupedReportIntervalSettingsLoader, value ) )
				{
					return;
				}
				_groupedReportIntervalSettingsLoader = value;
				RaisePropertyChanged( () => GroupedReportIntervalSettingsLoader );
			}
		}

		public ICommand DoneCommand
		{
			get
			{
				// A new command is built on every get. Closing this screen is all it does.
				return new MvxCommand( () =>
				{
					Close( this );
				} );
			}
		}

		public ICommand ImportReportCommand
		{
			get
			{
				return new MvxCommand( () =>
				{
					// Copying the delegate first means a reset to null between the check and the
					// call cannot throw. With no handler set, the command does nothing.
					var importRequest = OnImportReport;
					if (importRequest != null)
					{
						importRequest();
					}
					
				} );
			}
		}

		public ICommand DisplayAddReportIntervalReportWizardCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					DisplayAddReportIntervalWizard();
				});
			}
		}

		#region Reports

		private ObservableCollection<ImportedReportItemDisplayModel> _reports = new ObservableCollection<ImportedReportItemDisplayModel>();

		public ObservableCollection<ImportedReportItemDisplayModel> Reports
		{
			get { return _reports; }
			set
			{
				if ( Equals( _reports, value ) ) { return; }
				_reports = value;
				RaisePropertyChanged( () => Reports );
			}
		}

		#region ReportInterval

		private ObservableCollection<ReportIntervalDisplayModel> _reportIntervals = new ObservableCollection<ReportIntervalDisplayModel>();

		public ObservableCollection<ReportIntervalDisplayModel> ReportIntervals
		{
			get { return _reportIntervals; }
			set
			{
				if ( Equals( _reportIntervals, value ) )
				{
					return;
				}
				_reportIntervals = value;
				RaisePropertyChanged( () => HasNoReportIntervals );
				RaisePropertyChanged( () => ReportIntervals );
			}
		}


		/// <summary>
		/// True only when the list is empty and the interval loader has no info to show, so an
		/// empty-state message never appears alongside loader output.
		/// </summary>
		public bool HasNoReportIntervals
		{
			get { return !ReportIntervalLoader.HasInfo && ReportIntervals.Count == 0; }
		}

		private void DownloadReportIntervals()
		{
			if( CanAddReportInterval )
			{
				// The project and borehole ids must already be set by Init, since they go straight
				// into the fetch action.
				Dispatch( ActionCreator.FetchReportIntervals( ProjectId, BoreholeId, false ) );
			}
		}

		private void DownloadGroupedReportIntervalSettings()
		{
			if ( CanAddReportInterval )
			{
				Dispatch( ActionCreator.FetchGroupedReportIntervalSettings( ProjectId, false ) );
			}
		}

		private void DisplayAddReportIntervalWizard()
		{
			// The wizard receives the ids as strings in the bundle, read at the moment the command
			// runs.
			var bundle = new MvxBundle ( new Dictionary <string, string> ()
			{
				{ "projectId", ProjectId },
				{ "boreholeId", BoreholeId }
			});

			var viewModelRequest = new MvxViewModelRequest < ReportIntervalWizardViewModel >( bundle, null );
			var viewModel = _viewModelLoader.LoadViewModel( viewModelRequest, null ) as ReportIntervalWizardViewModel;
			ShowDialog( viewModel );
		}

		#endregion
		#endregion

		#region Properties
		/// <summary>
		/// Stores the ids that Update, the fetch actions, the wizard and OnResume all rely on.
		/// </summary>
		public void Init( string projectId, string boreholeId )
		{
			ProjectId = projectId;
			BoreholeId = boreholeId;
		}

		private string _projectHeader;

		public string ProjectHeader
		{
			get { return _projectHeader; }
			set
			{
				// The comparison ignores case, so changing "Project\nAlpha" to "Project\nALPHA"
				// keeps the old text and raises nothing. The id setters follow the same rule:
				// "ABC" then "abc" counts as no change.
				if ( string.Equals( _projectHeader, value, StringComparison.OrdinalIgnoreCase ) )
				{
					return;
				}
				_projectHeader = value;
				RaisePropertyChanged( () => ProjectHeader );
			}
		}

		private string _boreholeHeader;

		public string BoreholeHeader
		{
			get { return _boreholeHeader; }
			set
			{
				if ( string.Equals( _boreholeHeader, value, StringComparison.OrdinalIgnoreCase ) )
				{
					return;
				}
				_boreholeHeader = value;
				RaisePropertyChanged( () => BoreholeHeader );
			}
		}

		private string _boreholeId;

		public string BoreholeId
		{
			get { return _boreholeId; }
			set
			{
				if( string.Equals( _boreholeId, value, StringComparison.OrdinalIgnoreCase ) )
				{
					return;
				}
				_boreholeId = value;
				// The command getter returns a fresh command, so notifying it makes bindings fetch
				// one after the ids change.
				RaisePropertyChanged( () => DisplayAddReportIntervalReportWizardCommand );
				RaisePropertyChanged( () => BoreholeId );
			}
		}

		private string _projectId;

		public string ProjectId
		{
			get { return _projectId; }
			set
			{
				if( string.Equals( _projectId, value, StringComparison.OrdinalIgnoreCase ) )
				{
					return;
				}
				_projectId = value;
				RaisePropertyChanged( () => DisplayAddReportIntervalReportWizardCommand );
				RaisePropertyChanged( () => ProjectId );
			}
		}

		private bool _canAddReportInterval;

		public bool CanAddReportInterval
		{
			get { return _canAddReportInterval; }
			set
			{
				if( _canAddReportInterval == value )
				{
					return;
				}
				_canAddReportInterval = value;
				RaisePropertyChanged( () => CanAddReportInterval );
			}
		}

		private Action _onImportReport;

		public Action OnImportReport
		{
			get { return _onImportReport; }
			set
			{
				if( Equals( _onImportReport, value ) )
				{
					return;
				}
				_onImportReport = value;
				// ImportReportCommand calls whatever handler is current at run time, and this
				// notification rebinds it.
				RaisePropertyChanged( () => ImportReportCommand );
				RaisePropertyChanged( () => OnImportReport );
			}
		}

		#endregion
		/// <summary>
		/// Guards Initialize so the headers are built from the first valid state only. Later
		/// renames in the store do not update them.
		/// </summary>
		private bool _initialized;

		private void Initialize( AppState state )
		{
			if( _initialized )
			{
				return;
			}
			_initialized = true;

			var borehole = AppStateSelectors.GetBorehole( state, ProjectId, BoreholeId );
			var project = AppStateSelectors.GetProject( state, ProjectId );

			// Header text is a fixed label and the name on two lines, for example "Project" +
			// newline + "North Field".
			ProjectHeader = "Project" + Environment.NewLine + project.Name;
			BoreholeHeader = "Borehole" + Environment.NewLine + borehole.Name;
			RaisePropertyChanged( () => ProjectHeader );
			RaisePropertyChanged( () => BoreholeHeader );
		}

		public override void OnResume()
		{
			base.OnResume();

			// Without a project id there is nothing to load, so the dispatch is skipped.
			if ( !string.IsNullOrWhiteSpace( ProjectId ) )
			{
				Dispatch( ActionsCreator.LoadExternalReportCollections( ProjectId ) );
			}
		}

		protected override void Update( AppState state )
		{
			// Both lookups must succeed before anything else, because every later step reads from
			// them. If either is missing, the screen closes and the update stops.
			var projectState = AppStateSelectors.GetProject( state, ProjectId );
			var boreholeState = AppStateSelectors.GetBorehole( state, ProjectId, BoreholeId );

			if( boreholeState == null || projectState == null )
			{
				Close( this );
				return;
			}

			Initialize( state );
			// DidChange compares against the last value seen under the given key. A change to
			// either the borehole's report date or the share status date triggers a full rebuild
			// of Reports.
			if( DidChange( boreholeState.Reports?.ChangedDate, "boreholeState.Reports.ChangedDate" ) ||
				DidChange( projectState.ExternalReportShareStatus.ChangedDate, "projectState.ExternalReportShareStatus.ChangedDate" )
				)
			{
				HandleExternalReportShareStatusChanged( projectState, boreholeState );
			}

			// Interval settings are rebuilt only when their last status change moves.
			// HasNoReportIntervals is raised afterwards, because both the loader state and the
			// list may have changed.
			if ( DidChange(boreholeState.ReportIntervalState.ReportIntervalSettings.LastStatusChange("boreholeState.ReportIntervalState.ReportIntervalSettings")))
			{
				HandleReportIntervalSettingsChanged( projectState, boreholeState );
				RaisePropertyChanged( () => HasNoReportIntervals );
			}

			if ( DidChange(projectState.ReportIntervalState.GroupedReportIntervalSettings.LastStatusChange("projectState.ReportIntervalState.GroupedReportIntervalSettings")) )
			{
				HandleGroupedReportIntervalSettingsChanged( projectState, boreholeState );
			}

			// A null permission set counts as false. Going from false to true stores true and
			// starts both loaders, so the downloads can now dispatch. Going from true to false
			// also starts them, but the download methods then dispatch nothing.
			if (CanAddReportInterval != (projectState.PermissionSet?.CanManageIntervalReports ?? false))
			{
				CanAddReportInterval = projectState.PermissionSet?.CanManageIntervalReports ?? false;
				ReportIntervalLoader.Start();
				GroupedReportIntervalSettingsLoader.Start();
			}

			
		}

		private void HandleReportIntervalSettingsChanged( ProjectState projectState, BoreholeState boreholeState )
		{
			var updateObject =  boreholeState.ReportIntervalState.ReportIntervalSettings;

			// While fetching, the loader shows progress and the current list stays untouched.
			// Error and list updates wait until the fetch ends.
			ReportIntervalLoader.IsLoading = updateObject.IsFetching();

			if( ReportIntervalLoader.IsLoading )
			{
				return;
			}

			// The message becomes null when there is no exception, which clears any earlier error.
			ReportIntervalLoader.ErrorMessage = updateObject.Exception?.NiceMessage();

			// With no data, the existing list is kept rather than emptied.
			if( updateObject.Object == null ) { return;}

			var projectPermissionSet = projectState.PermissionSet;

			// The list is cleared and refilled in the order the store gives, so the view never
			// holds stale and fresh entries together.
			ReportIntervals.Clear();

			foreach( var reportIntervalSetting in updateObject.Object )
			{
				AddReportIntervalDisplayModel( reportIntervalSetting, projectPermissionSet );
			}

			RaisePropertyChanged( () => ReportIntervals );
		}

		private void AddReportIntervalDisplayModel( ReportIntervalSettingDto model, ProjectPermissionSet projectPermissionSet )
		{
			// Each row gets DeleteReportInterval as its callback and the project permission set,
			// and copies the DTO fields.
			var displayModel = new ReportIntervalDisplayModel ( DeleteReportInterval, projectPermissionSet )
			{
				BoreholeId = model.BoreholeId,
				Interval = model.Interval,
				Name = model.Name,
				Created = model.Created,
				DateModified = model.DateModified,
				Description = model.Description,
				ProjectId = model.ProjectId,
				SpecificIntervals = model.SpecificIntervals,
				_id = model._id
			};
			
			ReportIntervals.Add(displayModel);
		}

		/// <summary>
		/// Only the loader state changes here. The grouped settings data itself is not shown on
		/// this screen.
		/// </summary>
		private void HandleGroupedReportIntervalSettingsChanged(ProjectState projectState, BoreholeState boreholeState )
		{
			GroupedReportIntervalSettingsLoader.IsLoading = projectState.ReportIntervalState.GroupedReportIntervalSettings.IsFetching();
			if ( GroupedReportIntervalSettingsLoader.IsLoading )
			{
				return;
			}

			GroupedReportIntervalSettingsLoader.ErrorMessage = projectState.ReportIntervalState.GroupedReportIntervalSettings.Exception.NiceMessage();
		}

		private void DeleteReportInterval(ReportIntervalSettingDto model)
		{
			Dispatch (ActionCreator.DeleteReportInterval(model));
		}

		private void HandleExternalReportShareStatusChanged( ProjectState projectState, BoreholeState boreholeState )
		{
			Reports.Clear();

			// Keys ignore case, so collections named "Logs" and "logs" share one entry, and the
			// one that comes later wins.
			var models = new Dictionary<string, ImportedReportItemDisplayModel>( StringComparer.OrdinalIgnoreCase );

			// Collections without an _id are skipped, since the edit command looks up imported
			// reports by that id.
			var collections = projectState.ExternalReportCollections.Where( x => x._id != null );

			foreach( var collection in collections )
			{
				var collectionName = collection.DisplayName;

				var localVersions = ReportMatcher.FindLocalVersions( collection, projectState );
				var canShare = DetermineCanShare( collection, projectState );
				var item = new ImportedReportItemDisplayModel( collection, canShare, localVersions );

				ConfigureReportItemCommands( item, projectState );

				models[collectionName] = item;
			}

			// Rows are added sorted by ReportName, whatever the order of the store's collections.
			foreach ( var value in models.Values.OrderBy(x => x.ReportName ))
			{
				Reports.Add(value);
			}

			
			RaisePropertyChanged(()=>Reports);
		}

		/// <summary>
		/// The edit command passes item.IsEditable as its canShare argument. A private collection
		/// gets a delete that removes its local copies and the collection itself. A shared one with
		/// local copies gets a delete of the copies only. Any other item gets no delete command
		/// here.
		/// </summary>
		private void ConfigureReportItemCommands( ImportedReportItemDisplayModel item, ProjectState projectState )
		{
			bool isEditable = item.IsEditable;
			item.EditCommand = CreateEditCommand( projectState, item.ExternalCollection, item.LocalReports, isEditable );
			if (item.ExternalCollection.IsPrivate)
			{
				item.DeleteCommand = CreateDeletePrivateExternalReportCollection(item.ExternalCollection, item.LocalReports.Values);
			}
			else if( item.HasLocalVersion )
			{
				item.DeleteCommand = CreateDeleteLocalCommand( item.LocalReports.Values );
				
			}
		}

		private ICommand CreateDeleteLocalCommand( IEnumerable<ImportedReport> localReports )
		{
			return new MvxCommand( () =>
			{
				// Each local copy is deleted through its own action, with the file store passed
				// along with it.
				foreach( var localReport in localReports )
				{
					Dispatch (new DeleteImportedReport(localReport, _fileStore) );
				}
			} );
		}

		private ICommand CreateDeletePrivateExternalReportCollection(ExternalReportCollection collection, IEnumerable<ImportedReport> localReports )
		{
			return new MvxCommand(() =>
			{
				// IsPrivate is checked again when the command runs, not only when it was assigned.
				if (collection.IsPrivate)
				{
					foreach (var localReport in localReports)
					{
						Dispatch(new DeleteImportedReport(localReport, _fileStore));
					}
					Dispatch(new DeleteExternalReportCollection(collection));
				}
			});
		}

		private ICommand CreateEditCommand(ProjectState projectState, ExternalReportCollection collection, Dictionary<string, ImportedReport> localReports, bool canShare )
		{
			return new MvxCommand(() =>
			{
				var vm = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<EditImportedReportViewModel>(new MvxBundle(new Dictionary<string, string>()), null), null) as EditImportedReportViewModel;
				// A collection with no imported reports under its id gets an empty sequence rather
				// than a missing-key lookup.
				var version = projectState.ImportedReportsByGroup.ContainsKey( collection._id ) ? projectState.ImportedReportsByGroup[collection._id] : Enumerable.Empty<ImportedReport>();
				vm.Initialize( projectState.ClientId, collection, version, canShare, localReports );
				ShowDialog(vm);
			} );
		}

		/// <summary>
		/// Custom collections fall under the annotate permission. Every other type needs the
		/// share-reports permission. As in Update, a missing permission set counts as no permission.
		/// </summary>
		private bool DetermineCanShare( ExternalReportCollection collection, ProjectState projectState )
		{
			if( collection.ReportType != ReportType.Custom )
			{
				return projectState.PermissionSet?.CanShareReports ?? false;
			}
			return projectState.PermissionSet?.CanAnnotate ?? false;

		}
	}
}
