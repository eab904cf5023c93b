/*
 * Holds the whole application state as one object of sub-states and reduces each incoming message
 * into it. Reduce either replaces everything with a fresh AppState on sign-in or sign-out, sends
 * component messages to ComponentState alone, or runs every other sub-state's own reducer in a
 * fixed order. The state object is changed in place and returned, so callers get back the same
 * instance they passed, except after a sign-in or sign-out. Properties marked JsonIgnore are left
 * out of Json.NET serialization and keep their initializer defaults when an AppState is
 * deserialized.
 */
using System;
using Mitatix.App.Common.Components.AuditTrail;
using Mitatix.App.Common.Components.FeaturePermissions;
using Mitatix.App.Common.Components.Lithology;
using Mitatix.App.Common.Components.MyJobs;
using Mitatix.App.Common.Components.Masking;
using Mitatix.App.Common.Components.Masking.BoxRotation;
using Mitatix.App.Common.Components.Masking.Locks;
using Mitatix.App.Common.Components.Minerals;
using Mitatix.App.Common.Components.ProjectFinder;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing;
using Mitatix.App.Common.Components.Reports;
using Mitatix.App.Common.Components.Search;
using Mitatix.App.Common.Components.Settings;
using Mitatix.App.Common.Components.Update;
using Mitatix.App.Common.Components.Website;
using Mitatix.App.Common.Components.WebResources;
using Mitatix.App.Common.Interfaces.Components;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components
{
	public class AppState : IAppState
	{
		/// <summary>
		/// Excluded from JSON, so a deserialized AppState always starts with an empty
		/// ComponentState.
		/// </summary>
		[JsonIgnore]
		public ComponentState ComponentState { get; set; } = new ComponentState();

		public ManageSharesState ManageSharesState { get; set; } = new ManageSharesState();

		public WebResourcesState WebResourcesState { get; set; } = new WebResourcesState();

		public DownloadState DownloadState { get; set; } = DownloadState.InitialState();

		public MineralLookupState MineralState { get; set; } = new MineralLookupState();

		[JsonIgnore]
		public BoreholeLookupState BoreholeState { get; set; } = new BoreholeLookupState();

		/// <summary>
		/// Starts with no selection at all: every identifier is null and no editing mode is active.
		/// </summary>
		[JsonIgnore]
		public NavigationState NavigationState { get; set; } = new NavigationState(null, null, null, null, NavigationState.EditingState.None);

		public OverlayState OverlayState { get; set; } = new OverlayState();

		public ProjectsState Projects { get; set; } = new ProjectsState();

		public FeaturePermissionSetState FeaturePermissionSet { get; set; } = new FeaturePermissionSetState();
		public SettingsState SettingsState { get; set; } = new SettingsState();
		public AnnotationState AnnotationState { get; set; } = new AnnotationState();
		public CoreLogEntity CoreLogState { get; set; } = new CoreLogEntity();

		[JsonIgnore]
		public SearchState SearchState { get; set; } = new SearchState();

		[JsonIgnore]
		public SidePanelState SidePanelState { get; set; } = new SidePanelState();

		[JsonIgnore]
		public DepthEditingState DepthEditingState { get; set; } = new DepthEditingState();

		[JsonIgnore]
		public LayerDownloadInfoState LayerDownloadInfo { get; set; } = new LayerDownloadInfoState();

		[JsonIgnore]
		public WebsiteState WebsiteState { get; set; } = new WebsiteState();

		[JsonIgnore]
		public TrayLockState TrayLockState { get; set; } = new TrayLockState();
		public MaskingState MaskingState { get; set; } = new MaskingState();

		[JsonIgnore]
		public BoxAuditTrailState BoxAuditTrailState { get; set; } = new BoxAuditTrailState();

		[JsonIgnore]
		public RotateBoreholeState BoreholeRotationState { get; set; } = new RotateBoreholeState();

		[JsonIgnore]
		public ExploreState ExploreState { get; set; } = new ExploreState();

		public SegmentDepthEditingState SegmentDepthEditingState { get; set; } = new SegmentDepthEditingState();

		/// <summary>
		/// Only Reduce replaces this and ReportsState, through their private setters.
		/// </summary>
		[JsonIgnore]
		public MainDashboardState MainDashboardState { get; private set; } = new MainDashboardState();

		[JsonIgnore]
		public ReportsState ReportsState { get; private set; } = new ReportsState();

		public MyJobsState JobsState { get; set; } = new MyJobsState();

		public UpdateState UpdateState { get; set; } = new UpdateState();

		public AppState()
		{
		}

		/// <summary>
		/// Leaves every sub-state at its default and only keeps the given exception, which is not
		/// serialized.
		/// </summary>
		public AppState(Exception loadException)
		{
			LoadException = loadException;
		}

		[JsonIgnore]
		public Exception LoadException { get; set; }

	    /// <summary>
	    /// Sub-reducers receive the same message in the order listed, and each result is written
	    /// back onto the same object.
	    /// </summary>
	    public static AppState Reduce(AppState inputState, Message message)
      {
	        // Both messages discard all previous state, including serialized sub-states, before
	        // the message is reduced into the fresh object.
	        if (message.MessageType == "UserSignOut" || message.MessageType == "UserSignedIn") {
	            inputState = new AppState();
	        }

	        // Component messages stop here, so none of the reducers below ever see them.
	        var componentMessage = message as IComponentMessage;
	        if (componentMessage != null) {
	            inputState.ComponentState = ComponentState.Reduce(inputState.ComponentState, message);
	            return inputState;
	        }

	        // From here each property is replaced by its reducer's result; a reducer returning
	        // null leaves that property null for later messages.
	        inputState.UpdateState = UpdateState.Reduce(inputState.UpdateState, message);
	        inputState.FeaturePermissionSet = FeaturePermissionSetState.Reduce(inputState.FeaturePermissionSet, message);
	        inputState.ManageSharesState = ManageSharesState.Reduce(inputState.ManageSharesState, message);
	        inputState.DownloadState = DownloadState.Reduce(inputState.DownloadState, message);
	        inputState.MineralState = MineralLookupState.Reduce(inputState.MineralState, message);
	        inputState.BoreholeState = BoreholeLookupState.Reduce(inputState.BoreholeState, message);
	        inputState.NavigationState = NavigationState.Reduce(inputState.NavigationState, message);
	        inputState.OverlayState = OverlayState.Reduce(inputState.OverlayState, message);
	        inputState.Projects = ProjectsState.Reduce(inputState.Projects, message);
	        inputState.SettingsState = SettingsState.Reduce(inputState.SettingsState, message);
	        inputState.SearchState = SearchState.Reduce(inputState.SearchState, message);
	        inputState.SidePanelState = SidePanelState.Reduce(inputState.SidePanelState, message);
	        inputState.DepthEditingState = DepthEditingState.Reduce(inputState.DepthEditingState, message);
	        inputState.LayerDownloadInfo = LayerDownloadInfoState.Reduce(inputState.LayerDownloadInfo, message);
	        inputState.WebsiteState = WebsiteState.Reduce(inputState.WebsiteState, message);
	        inputState.TrayLockState = TrayLockState.Reduce(inputState.TrayLockState, message);
	        inputState.MaskingState = MaskingState.Reduce(inputState.MaskingState, message);
	        inputState.BoxAuditTrailState = BoxAuditTrailState.Reduce(inputState.BoxAuditTrailState, message);
	        inputState.BoreholeRotationState = RotateBoreholeState.Reduce(inputState.BoreholeRotationState, message);
	        inputState.ExploreState = Components.ExploreState.Reduce(inputState.ExploreState, message);

		    inputState.AnnotationState = AnnotationState.Reduce(inputState.AnnotationState, message);
	        // Unlike the others, this reducer also gets the whole state. Sub-states reduced above
	        // already hold this message's result, while CoreLogState and the ones after it still
	        // hold the previous one, so reordering these lines changes what it reads.
	        inputState.SegmentDepthEditingState = SegmentDepthEditingState.Reduce(inputState.SegmentDepthEditingState, message, inputState);
	        inputState.CoreLogState = CoreLogEntity.Reduce(inputState.CoreLogState, message);
	        inputState.MainDashboardState = Components.MainDashboardState.Reduce(inputState.MainDashboardState, message);
	        inputState.ReportsState = ReportsState.Reduce(inputState.ReportsState, message);
	        inputState.WebResourcesState = WebResourcesState.Reduce(inputState.WebResourcesState, message);
	        inputState.JobsState = MyJobsState.Reduce(inputState.JobsState, message);

	        // The same instance that came in, or the fresh one created for sign-in or sign-out.
	        return inputState;
	    }
	}
}
