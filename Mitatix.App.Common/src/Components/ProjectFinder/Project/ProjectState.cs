/*
 * Reduces application messages into one project's client-side state. This state covers its loaded
 * boreholes, borehole groups, report product index, workspaces, external report collections and
 * the status of each fetch. Reduce first drops messages aimed at another project or at a borehole
 * that is not loaded. It then switches on MessageType and changes the state mostly in place.
 * Unmatched types, and a few handled ones, go on to ReduceSubStates, which runs the spectral
 * classification, project info and report interval reducers and then ReduceBoreholes over every
 * borehole. Workspace edits work on SelectedWorkspace, which is normally a copy of
 * OriginalSelectedWorkspace, and most of them stamp WorkspacesChanged with the current time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Newtonsoft.Json;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using System.Globalization;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using Mitatix.App.Common.Components.ReportManagement.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Helpers;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectReports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
	/// <summary>
	/// Holds one project's client-side state. Reduce changes it in place and returns the same
	/// instance for most messages; it swaps in new collections only where a case assigns them.
	/// Members marked JsonIgnore hold session or UI state and are left out of serialisation.
	/// </summary>
	public class ProjectState
	{		
		/// <summary>
		/// The project id that the ProjectId of project-specific messages, SelectProject and the
		/// fetch cases is compared against. A message whose ProjectId differs from it is ignored by
		/// Reduce before the switch.
		/// </summary>
		public string _id { get; set; }
		public string ClientId { get; set; }
		public string Name { get; set; }
		public string ContinentName { get; set; }
		public string CountryName { get; set; }
		public string RegionName { get; set; }

		public DateTime CreationDate { get; set; }

		/// <summary>
		/// Set by FetchBoreholesStarted and cleared by FetchBoreholesSuccess or
		/// FetchBoreholesFailed, in each case only when the message's ProjectId equals _id.
		/// </summary>
		public bool IsFetchingBoreholes { get; set; }

		/// <summary>
		/// Raised by FetchProjectFileTypeAliasesStarted and lowered by its success or failure.
		/// Those cases write the same ErrorMessage as the borehole fetch, so starting an alias
		/// fetch also clears a borehole fetch error.
		/// </summary>
		public bool IsFileTypeAliasesFetching { get; set; }  

		/// <summary>
		/// Keyed by borehole id. Reduce uses it to gate borehole-specific messages,
		/// FetchBoreholesSuccess rebuilds it, and ReduceBoreholes swaps in a new dictionary with
		/// the same keys each time a message is passed down.
		/// </summary>
		public Dictionary<string, BoreholeState> Boreholes { get; set; } = new Dictionary<string, BoreholeState>();
		
		/// <summary>
		/// Holds groups split into visible and hidden lists. A group is visible when at least one
		/// of its boreholes is a key in Boreholes, and the split is worked out again whenever
		/// groups or boreholes are fetched.
		/// </summary>
		public BoreholeGroupsState BoreholeGroups { get; set; } = new BoreholeGroupsState();

        /// <summary>
        /// Reduced by ProjectInfoState.Reduce in ReduceSubStates, and also directly in the hide,
        /// show and change layer cases.
        /// </summary>
        public ProjectInfoState ProjectInfo { get; set; } = new ProjectInfoState();

        public ProjectReportIntervalState ReportIntervalState { get; set; } = new ProjectReportIntervalState();

        /// <summary>
        /// Some cases replace this list with a new one (create, share, fetch, delete). Others
        /// change entries in place, setting their BoreholeStatus or DisplayName. A holder of the
        /// old list therefore sees in-place edits but not the replacements.
        /// </summary>
        public List<ExternalReportCollection> ExternalReportCollections { get; set; } = new List<ExternalReportCollection> { };

		[JsonIgnore]
		public ExternalReportShareStatus ExternalReportShareStatus { get; set; } = new ExternalReportShareStatus();

        /// <summary>
        /// Imported reports grouped under the id of the external report collection they belong to.
        /// When a collection is created or shared, the entry filed under its OriginalId is moved to
        /// the new id.
        /// </summary>
        public Dictionary<string, List<ImportedReport>> ImportedReportsByGroup { get; set; } = new Dictionary<string, List<ImportedReport>> { };

        /// <summary>
        /// Read and written as Unix time through UnixDateTimeConverter. The pixel size, borehole
        /// group, borehole and alias cases set it to DateTime.Now, not to the message's AtTime.
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime? LastUpdated { get; set; }

		/// <summary>
		/// Shared by the borehole fetch and the file type alias fetch, so it shows whichever of the
		/// two wrote last.
		/// </summary>
		public string ErrorMessage { get; set; }

        /// <summary>
        /// Replaced only by FetchProjectPermissionsSuccess, and only when the permission set's own
        /// ProjectId equals _id.
        /// </summary>
        public ProjectPermissionSet PermissionSet { get; set; }

		[JsonIgnore]
		public bool IsFetchingPermissions { get; set; }

		[JsonIgnore]
		public bool IsUpdatingPixelSize { get; set; }

		[JsonIgnore]
		public string PixelUpdateError { get; set; }

		/// <summary>
		/// Set by UpdatePixelSizeSuccess and FetchProjectPixelSizeSuccess. An UpdatePixelSizeFailed
		/// carrying HttpNotFound sets it as well; other failures leave it unchanged.
		/// </summary>
		public double PixelSize { get; set; }

		/// <summary>
		/// The private setter means that only code in this class can replace it, which here is the
		/// FetchProjectFileTypeAliasesSuccess case.
		/// </summary>
		public IEnumerable<FileTypeAlias> FileTypeAliases { get; private set; } = Enumerable.Empty<FileTypeAlias>();

		/// <summary>
		/// Fetch, save and delete always assign a new list here, never adding to the old one. A
		/// reference taken before one of these messages keeps the earlier contents.
		/// </summary>
		public IEnumerable<WorkspaceDTO> Workspaces { get; set; } = new List<WorkspaceDTO>();

		/// <summary>
		/// Holds the fetch flag, error and LastUpdated for workspace fetches. Save and delete also
		/// write LastUpdated, using the message's AtTime.
		/// </summary>
		public DataState WorkspaceData { get; set; } = new DataState();

		/// <summary>
		/// Stays DateTime.MinValue until the first workspace change, after which most workspace
		/// cases set it to DateTime.Now. Views can compare it with a value they stored before to
		/// spot a change.
		/// </summary>
		[JsonIgnore]
		public DateTime WorkspacesChanged { get; set; } = DateTime.MinValue;

		/// <summary>
		/// The workspace being shown and edited. It can be a copy of OriginalSelectedWorkspace,
		/// EmptyWorkspace, the exploration ProjectWorkspace, a trimmed exploration copy or a
		/// workspace built from a shared link. Many cases return early when it is null.
		/// </summary>
		[JsonIgnore] 
		public WorkspaceDTO SelectedWorkspace { get; set; }

		/// <summary>
		/// Saved RGB plots of this project, each under the instance id of its plot.
		/// </summary>
		[JsonIgnore]
		public List<ThreeBandReportWizardContext> ThreeBandReports { get; set; } = new List<ThreeBandReportWizardContext>();

		/// <summary>
		/// Private, and set only by select, save, delete, unselect and shared-link cases.
		/// HasWorkspaceChanges compares it with SelectedWorkspace.
		/// </summary>
		[JsonIgnore]
		private WorkspaceDTO OriginalSelectedWorkspace { get; set; }

        /// <summary>
        /// Set true by StartWorkspaceEditMessage and by a save whose New flag is true. Cancel,
        /// delete, losing selection in SelectProject, and UnselectProject clear it.
        /// </summary>
        [JsonIgnore]
        public bool IsEditingWorkspace { get; set; }

        /// <summary>
        /// True between SaveWorkspaceStarted and SaveWorkspaceSuccess or SaveWorkspaceFailed.
        /// Cancel, delete and losing selection in SelectProject also reset it.
        /// </summary>
        [JsonIgnore]
		public bool IsBusySavingWorkspace { get; set; }

		/// <summary>
		/// Holds the NiceMessage of the last save failure. A new save start, success, cancel,
		/// delete or deselect clears it.
		/// </summary>
		[JsonIgnore]
		public string WorkspaceSaveErrorMessage { get; set; }

		[JsonIgnore]
		public bool HasWorkspaceChanges
		{
			// This is a change check between the saved workspace and the edited copy. When a
			// workspace is selected, SelectedWorkspace is a Copy of OriginalSelectedWorkspace, so
			// edits never touch the stored entry in Workspaces.
			get { return !OriginalSelectedWorkspace.IsSame(SelectedWorkspace); }
		}

        /// <summary>
        /// Holds exploration mode. It tracks the list of boreholes being explored and the
        /// project-wide list it may share by reference, the project workspace, and the borehole
        /// workspace parked while a single report is explored.
        /// </summary>
        public ExploreProjectReportsState ExploreState { get; set; } = new ExploreProjectReportsState();
        
		/// <summary>
		/// Set only by SelectProject and UnselectProject. Most workspace and exploration cases do
		/// nothing unless it is true.
		/// </summary>
		[JsonIgnore]
		public bool Selected { get; set; }

        [JsonIgnore]
        public ProjectSpectralClassificationState SpectralClassification { get; set; } = new ProjectSpectralClassificationState();

        public TrayTypeEnum TrayType { get; set; }

        /// <summary>
        /// Moved through Start, Success, Failure and Stop by the four FetchProjectCaptureDetails
        /// messages. Only CaptureState is shown as changed by them.
        /// </summary>
        [JsonIgnore]
        public UpdateObject<object> CaptureState { get; set; } = new UpdateObject<object>();

        [JsonIgnore]
		public ProjectImageProductsState ProjectImageProductState { get; set; } = new ProjectImageProductsState();

        /// <summary>
        /// Tracks the project-wide mineral map availability fetch. Each borehole also gets its own
        /// slice of the result when the fetch succeeds.
        /// </summary>
        public UpdateObject<List<ProjectImageProductSectionAvailabilityDto>> MineralMapState { get; set; } = new UpdateObject<List<ProjectImageProductSectionAvailabilityDto>>();

		/// <summary>
		/// The private setter keeps the instance fixed. Reduce changes its fields in place and may
		/// replace its ProductDictionary.
		/// </summary>
		[JsonIgnore]
		public ProjectReportStatus ProjectReportStatus { get; private set; } = new ProjectReportStatus();

        /// <summary>
        /// Tracks the project-wide report availability fetch. As with mineral maps, each loaded
        /// borehole receives its own list on success.
        /// </summary>
        public UpdateObject<List<ReportAvailabilityModel>> ReportAvailabilityState { get; set; } = new UpdateObject<List<ReportAvailabilityModel>>();

        /// <summary>
        /// Get-only, so the status object is never replaced. The export cases call Start, Success
        /// and Failure on it.
        /// </summary>
        [JsonIgnore]
        public UpdateObject<object> ExportBoreholeDetailsAsCsvStatus { get; } = new UpdateObject<object>();

        /// <summary>
        /// Handles one message for this project. Cases that don't match go to ReduceSubStates,
        /// which passes the message to the sub-states and every borehole. Many workspace edits
        /// apply only while this project is Selected, and they stamp WorkspacesChanged so watchers
        /// refresh.
        /// </summary>
        public static ProjectState Reduce(ProjectState state, Message message)
		{
			// Project-specific messages for other projects are ignored, so this reducer can run
			// for every project in the store.
			if ((message is Messages.IProjectSpecific messageWithProjectId) && (messageWithProjectId.ProjectId != state._id))
			{
				// Not for us!
				return state;
			}

			// Borehole-specific messages are dropped unless the borehole is loaded in this
			// project. A null BoreholeId is dropped too, before the dictionary lookup could throw.
			if ((message is Mosaic.Messages.IBoreholeSpecific messageWithBoreholeId) && (messageWithBoreholeId.BoreholeId == null || !state.Boreholes.ContainsKey(messageWithBoreholeId.BoreholeId)))
			{
				// Not for us!
				return state;
			}

			switch (message.MessageType)
			{
                // Starting a fetch raises the flag and clears any old error. LastUpdated is left
                // alone until the success case.
                case nameof(FetchProjectImageProductsStarted):
					state.ProjectImageProductState.IsFetching = true;
					state.ProjectImageProductState.ErrorMessage = null;
					return state;

				// Matched by this fixed string, while the body reads the message as
				// FetchProjectImageProductsSucceeded. Only the message's AtTime is copied into the
				// state.
				case "FetchProjectImageProductsSuccess":
					var fetchProjectImageProductsCompleted = message.To<FetchProjectImageProductsSucceeded>();
					state.ProjectImageProductState.IsFetching = false;
					state.ProjectImageProductState.ErrorMessage = null;
					state.ProjectImageProductState.LastUpdated = fetchProjectImageProductsCompleted.AtTime;
					return state;

				// The exception goes to CaptureState.Failure. Stop is left to
				// FetchProjectCaptureDetailsCompleted.
				case nameof(FetchProjectCaptureDetailsFailed):
					var details = message.To<FetchProjectCaptureDetailsFailed>();
					state.CaptureState.Failure(details.Exception);
					return state;

				// Writes the range under SeriesKey, scoped by the sensor title and report name in
				// SettingScope. A project that is not selected returns unchanged without stamping
				// WorkspacesChanged.
				case (nameof(LimitSeriesRangeForReportMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var limitSeriesRangeMessage = message.To<LimitSeriesRangeForReportMessage>();

						WorkspaceSeriesExtensions.SetSeriesRange(state.SelectedWorkspace, limitSeriesRangeMessage.SeriesKey, limitSeriesRangeMessage.Range, limitSeriesRangeMessage.SettingScope.SensorTitle, limitSeriesRangeMessage.SettingScope.ReportName);

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				// ClearSeriesRange receives only SeriesKey. The reset therefore goes by key alone
				// and is not scoped by sensor or report as the limit case was.
				case (nameof(ResetSeriesRangeForReportMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var resetSeriesRangeMessage = message.To<ResetSeriesRangeForReportMessage>();

						state.SelectedWorkspace.ClearSeriesRange(resetSeriesRangeMessage.SeriesKey);

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				// The Contains check keeps each borehole id in the list at most once.
				// SelectedBoreholes may be the same list as ProjectSelectedBoreholes, so an add
				// here can show in both.
				case nameof(ExploreReportsForBoreholeMessage):
					if (state.Selected)
					{
						var epxloreReportMessage = message.To<ExploreReportsForBoreholeMessage>();

						// The user has selected and wants to explore the reports.
						if (!state.ExploreState.SelectedBoreholes.Contains(epxloreReportMessage.BoreholeId))
						{
							state.ExploreState.SelectedBoreholes.Add(epxloreReportMessage.BoreholeId);
						}
					}
					return state;

				// Removes the borehole id only when it is present. No workspace is touched and
				// WorkspacesChanged is not stamped.
				case nameof(UnExploreReportsForBoreholeMessage):
					if (state.Selected)
					{
						var unExploreReportsMessage = message.To<UnExploreReportsForBoreholeMessage>();

						if (state.ExploreState.SelectedBoreholes.Contains(unExploreReportsMessage.BoreholeId))
						{
							state.ExploreState.SelectedBoreholes.Remove(unExploreReportsMessage.BoreholeId);
						}
					}
					return state;

                case (nameof(ExploreSpecificReportMessage)):
                    if (state.Selected)
                    {
                        if (state.SelectedWorkspace == null)
                        {
                            return state;
                        }

                        // The copy keeps only entries that match the message's UniqueId: graphs by
                        // UniqueId, core logs by CoreLogName, boundary data reports by UniqueId,
                        // and imported report names by value. For example, graphs A, B and C with
                        // UniqueId B leave just B. Each loop takes a ToList snapshot, so it can
                        // remove from the same list it is filtering.
                        var exploreSpecificReportMessage = message.To<ExploreSpecificReportMessage>();

                        // The user has selected and wants to explore the reports.
                        var exploreCopy = state.SelectedWorkspace.Copy();

                        // Remove all other graphs, runs, cores, bands.
                        foreach (var graphToRemove in exploreCopy.Graphs.Where(x => x.UniqueId != exploreSpecificReportMessage.UniqueId).ToList())
                        {
                            exploreCopy.Graphs.Remove(graphToRemove);
                        }
                        foreach (var runsToRemove in exploreCopy.CoreLogs.Where(x => x.CoreLogName != exploreSpecificReportMessage.UniqueId).ToList())
                        {
                            exploreCopy.CoreLogs.Remove(runsToRemove);
                        }

                        // A cross report spans several reports, so it can't survive when only one
                        // report is kept.
                        exploreCopy.CrossReport = null;
                        foreach (var boundaryDataReport in exploreCopy.BoundaryDataReports.Where(x => x.UniqueId != exploreSpecificReportMessage.UniqueId).ToList())
                        {
                            exploreCopy.BoundaryDataReports.Remove(boundaryDataReport);
                        }

                        foreach (var importedReport in exploreCopy.ImportedReports.Where(x => x != exploreSpecificReportMessage.UniqueId).ToList())
                        {
                            exploreCopy.ImportedReports.Remove(importedReport);
                        }

                        // The full workspace is parked before the trimmed copy replaces it, so
                        // CloseProjectExplorationMessage can put it back.
                        state.ExploreState.BoreholeWorkspaceHolder = state.SelectedWorkspace;

                        state.SelectedWorkspace = exploreCopy;
                        // A new list is made here, not a Clear on the old one. That matters
                        // because SelectedBoreholes may be the same list instance as
                        // ProjectSelectedBoreholes, which is shared when navigating to project
                        // exploration.
                        state.ExploreState.SelectedBoreholes = new List<string>();
                        state.ExploreState.SelectedBoreholes.Add(exploreSpecificReportMessage.BoreholeId);
                    }
                    return state;

                case (nameof(CloseProjectExplorationMessage)):
                    if (state.Selected)
                    {

                        // The parked workspace is put back only if exploration swapped in a
                        // cut-down copy. When the project workspace is showing, the current
                        // selection is kept.
                        if ((state.SelectedWorkspace != state.ExploreState.ProjectWorkspace) && (state.ExploreState.BoreholeWorkspaceHolder != null))
                        {
                            state.SelectedWorkspace = state.ExploreState.BoreholeWorkspaceHolder;
                            state.WorkspacesChanged = DateTime.Now;
                        }

                        // This assigns the list itself, not a copy, so later edits to
                        // SelectedBoreholes also change ProjectSelectedBoreholes.
                        state.ExploreState.SelectedBoreholes = state.ExploreState.ProjectSelectedBoreholes;
                        // Clearing the holder makes a second close leave the workspace alone,
                        // because the restore check needs a non-null holder.
                        state.ExploreState.BoreholeWorkspaceHolder = null;

                        // Exploration ends only here; NavigateAwayFromProjectExplorationMessage
                        // leaves IsExploring set.
                        state.ExploreState.IsExploring = false;
                    }
                    return state;

                case (nameof(UnselectBoreholeMessage)):
                    if (state.Selected)
                    {
                        // With KeepEditState while exploring, the view goes back to the project
                        // workspace and the shared borehole list, and the parked workspace is
                        // dropped. Every selected project then also passes the message to the
                        // sub-states and boreholes; an unselected one stops here.
                        var unselectMessage = message.To<UnselectBoreholeMessage>();

                        if (unselectMessage.KeepEditState)
                        {
                            if (state.ExploreState.IsExploring && state.ExploreState.ProjectWorkspace != null)
                            {
                                state.SelectedWorkspace = state.ExploreState.ProjectWorkspace;
                                state.ExploreState.SelectedBoreholes = state.ExploreState.ProjectSelectedBoreholes;
                                state.ExploreState.BoreholeWorkspaceHolder = null;
                            }
                        }
                        return ReduceSubStates(state, message);
                    }
                    return state;

                case (nameof(NavigateToProjectExplorationMessage)):
                    if (state.Selected)
                    {
                        // On the first visit the project workspace starts as EmptyWorkspace. Later
                        // visits reuse the one NavigateAwayFromProjectExplorationMessage stored,
                        // so edits made during exploration carry over.
                        state.ExploreState.IsExploring = true;

                        // The list is made lazily, so the assignment below never leaves
                        // SelectedBoreholes null.
                        if (state.ExploreState.ProjectSelectedBoreholes == null)
                        {
                            state.ExploreState.ProjectSelectedBoreholes = new List<string>();
                        }

                        state.ExploreState.SelectedBoreholes = state.ExploreState.ProjectSelectedBoreholes;

                        if (state.ExploreState.ProjectWorkspace == null)
                        {
                            state.ExploreState.ProjectWorkspace = WorkspaceDTO.EmptyWorkspace;
                        }

                        state.SelectedWorkspace = state.ExploreState.ProjectWorkspace;
                        state.WorkspacesChanged = DateTime.Now;

                    }
                    return state;

                case (nameof(NavigateAwayFromProjectExplorationMessage)):
                    if (state.Selected && state.ExploreState.IsExploring)
                    {
                        // The workspace edited during exploration is kept as the project
                        // workspace. The selection goes on with a copy so later edits don't change
                        // the kept one.
                        state.ExploreState.ProjectWorkspace = state.SelectedWorkspace;
                        // Runs only while exploring. The kept workspace and the new selection
                        // begin equal but are separate objects.
                        state.SelectedWorkspace = state.SelectedWorkspace.Copy();
                    }

                    return state;

                case (nameof(OverlayLayersMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						// False means overlaid layers. Options is read without a null check here,
						// unlike the image-depth case, which creates one when it is missing.
						state.SelectedWorkspace.Options.ImagesSideBySide = false;

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(HorizontalStackLayersMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						// True means layers drawn side by side, the opposite of the overlay case.
						state.SelectedWorkspace.Options.ImagesSideBySide = true;

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(Workspace.Messages.SelectWorkspaceMessage)):
					if (state.Selected)
					{
						var workspaceSelectedMessage = message.To<Workspace.Messages.SelectWorkspaceMessage>();
						var selectWorkspaceWithId = workspaceSelectedMessage.WorkspaceId;

						// If the id is not found, Original stays null and the selection becomes an
						// empty workspace, so the workspace cases can still assume it is there.
						state.OriginalSelectedWorkspace = state.Workspaces?.FirstOrDefault(x => x._id == selectWorkspaceWithId);
						// The Copy keeps edits off the entry in Workspaces until a save replaces
						// it.
						state.SelectedWorkspace = state.OriginalSelectedWorkspace?.Copy() ?? WorkspaceDTO.EmptyWorkspace;

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(RemoveLayerFromWorkspaceMessage)):
					if (state.Selected)
					{
						var removeFromWorkspaceMessaage = message.To<RemoveLayerFromWorkspaceMessage>();

						// The null-conditional chain gives a null layer when there is no selection
						// or no layer list. Nothing is removed then, but WorkspacesChanged is
						// still stamped.
						var layer = state.SelectedWorkspace?.Layers?.FirstOrDefault(x => x.UniqueId == removeFromWorkspaceMessaage.WorkspaceLayerId);

						if (layer != null)
						{
							state.SelectedWorkspace.Layers.Remove(layer);
						}

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case nameof(HideLayerMessage):
					if (state.Selected && state.Boreholes != null)
					{
						// The Boreholes check guards the ReduceBoreholes call further down. Hiding
						// only clears Visible, so the layer keeps its Order and can be shown again
						// in place.
						var hideLayerMessage = message.To<HideLayerMessage>();

						var hiddenLayer = state.SelectedWorkspace?.Layers?.FirstOrDefault(x => x.UniqueId == hideLayerMessage.UniqueId);

						if (hiddenLayer != null)
						{
							hiddenLayer.Visible = false;
						}

						state.WorkspacesChanged = DateTime.Now;

						// The borehole and project-info reducers are run here as well, because
						// this case returns without going through ReduceSubStates.
						state.Boreholes = ReduceBoreholes(state.Boreholes, message);
                        state.ProjectInfo = ProjectInfoState.Reduce(state.ProjectInfo, message);
                    }
                    return state;

				case (nameof(ShowLayerMessage)):
					if (state.Selected && state.Boreholes != null)
					{
						var showLayerMessage = message.To<ShowLayerMessage>();

						var workspaceLayer = state.SelectedWorkspace?.Layers?.FirstOrDefault(x => x.UniqueId == showLayerMessage.ProductToAdd.UniqueId);

						if (workspaceLayer != null)
						{
							workspaceLayer.Visible = true;
						}
						else
						{
							// A missing layer is appended with an Order one above the current
							// maximum. Orders 1, 2 and 5 give 6, and an empty list gives 1. Only
							// ProductId, Sensor and Order are set, and the other fields keep
							// WorkspaceLayer's own defaults.
							state.SelectedWorkspace?.Layers?.Add(new WorkspaceLayer
							{
								ProductId = showLayerMessage.ProductToAdd.ProductId,
								Sensor = showLayerMessage.ProductToAdd.Sensor,
								Order = state.SelectedWorkspace.Layers.Count() == 0
												? 1
												: state.SelectedWorkspace.Layers.Max(x => x.Order) + 1
							});
						}

						state.WorkspacesChanged = DateTime.Now;
						state.Boreholes = ReduceBoreholes(state.Boreholes, message);
                        state.ProjectInfo = ProjectInfoState.Reduce(state.ProjectInfo, message);
                    }
                    return state;

				case (nameof(ChangeLayerMessage)):
					if (state.Selected)
					{
						if (state.Boreholes != null)
						{
							// The layer is found by OldUniqueId and only its ProductId is taken
							// from the modified layer. No other field of ModifiedLayer is copied
							// here.
							var changeLayerMessage = message.To<ChangeLayerMessage>();

							var layer = state.SelectedWorkspace?.Layers?.FirstOrDefault(x => x.UniqueId == changeLayerMessage.OldUniqueId);

							if (layer != null)
							{
								layer.ProductId = changeLayerMessage.ModifiedLayer.Product.ProductId;
							}

							state.WorkspacesChanged = DateTime.Now;

							state.Boreholes = ReduceBoreholes(state.Boreholes, message);
                            state.ProjectInfo = ProjectInfoState.Reduce(state.ProjectInfo, message);
                        }
                    }
                    return state;

				// The message type is matched by a fixed string, not nameof, and the body reads it
				// as EditLayerForWorkspaceMessage. Renaming either type will not change this
				// match.
				case "RenameLayerForWorkspaceMessage":
					{
						var editLayerForWorkspaceMessage = message.To<EditLayerForWorkspaceMessage>();

						// A layer is edited by removing the old entry and adding the new one, so
						// the edited layer moves to the end of the list but keeps its own Order.
						var removeExisting = state.SelectedWorkspace?.Layers?.FirstOrDefault(x => x.UniqueId == editLayerForWorkspaceMessage.WorkspaceLayer.UniqueId);

						if (removeExisting != null)
						{
							state.SelectedWorkspace.Layers.Remove(removeExisting);
						}

						// This case has no Selected check. With no selection or layer list the add
						// is skipped, but WorkspacesChanged is still stamped.
						state.SelectedWorkspace?.Layers?.Add(editLayerForWorkspaceMessage.WorkspaceLayer);
						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(DeleteWorkspaceSuccess)):
					var deleteWorkspace = message.To<DeleteWorkspaceSuccess>();

					// Runs whether or not this project is selected. The filtered list replaces
					// Workspaces, and an id that is not found leaves the list unchanged.
					var updatedWorkspaces = state.Workspaces.Where(x => x._id != deleteWorkspace.WorkspaceId).ToList();
					state.Workspaces = updatedWorkspaces;

					// After a delete, selection falls back to the default workspace. If there is
					// no default, SelectedWorkspace becomes null and the workspace edit cases then
					// return early.
					state.OriginalSelectedWorkspace = state.Workspaces.FirstOrDefault(x => x.IsDefault);
					state.SelectedWorkspace = state.OriginalSelectedWorkspace?.Copy();

					state.IsEditingWorkspace = false;
					state.WorkspaceSaveErrorMessage = null;
					state.IsBusySavingWorkspace = false;

					// Uses the message's AtTime, the time the delete was reported, whereas
					// WorkspacesChanged below takes the current clock.
					state.WorkspaceData.LastUpdated = deleteWorkspace.AtTime;
					state.WorkspacesChanged = DateTime.Now;

					return state;

				case nameof(UpdatePixelSizeFailed):
					var updatePixelSizeFailedMessage = message.To<UpdatePixelSizeFailed>();

					state.IsUpdatingPixelSize = false;

					// A 404 is taken to mean the server lacks this endpoint. The size is still set
					// locally and the user is told so. Other failures keep the previous PixelSize.
					if (updatePixelSizeFailedMessage.Exception is HttpNotFound)
					{
						state.PixelUpdateError = "Saved on your PC. The server does not support this function yet. Press Cancel to close.";
						state.PixelSize = updatePixelSizeFailedMessage.PixelSize;
					}
					else
					{
						state.PixelUpdateError = updatePixelSizeFailedMessage.Exception.NiceMessage();
					}

					// Stamped on both branches, so the not-found fallback and a plain error each
					// update LastUpdated.
					state.LastUpdated = DateTime.Now;
					return state;

				case nameof(FetchBoreholeGroupsStarted):
				{
					var fetchBoreholeGroupsStarted = message.To<FetchBoreholeGroupsStarted>();

					// Applies only when the message's ProjectId equals _id. Otherwise the state
					// comes back untouched.
					if (fetchBoreholeGroupsStarted.ProjectId == state._id)
	                {
						state.BoreholeGroups.IsFetching = true;
						state.BoreholeGroups.ErrorMessage = null;
	                }
	                return state;
				}

                case nameof(FetchBoreholeGroupsSuccess):
				{
					var fetchBoreholeGroupsSuccess = message.To<FetchBoreholeGroupsSuccess>();

					// Unlike the Started and Failed cases, this one does not check ProjectId. For
					// example, G1 holding b1 and b2 and G2 holding b3, with only b2 loaded, gives
					// visible [G1] and hidden [G2].
					state.BoreholeGroups.IsFetching = false;
					state.BoreholeGroups.ErrorMessage = null;

					// Preserve the order from the mosaic.
					var groups = fetchBoreholeGroupsSuccess.BoreholeGroups.ToList();
					var visibleGroups = new List<BoreholeGroups>();
					var hiddenGroups = new List<BoreholeGroups>();

					// A group is visible if at least one of its boreholes is loaded in this
					// project. Groups keep the order the server sent them in.
					foreach (var boreholeGroup in groups)
					{
						// If we have one borehole from this group in the mosaic, this group should be visible again.
						if (boreholeGroup.Boreholes.Any(x => state.Boreholes.ContainsKey(x.boreholeId)))
						{
							visibleGroups.Add(boreholeGroup);
						}
						else
						{
							hiddenGroups.Add(boreholeGroup);
						}
					}
					
					state.BoreholeGroups.VisibleGroups = visibleGroups;
					state.BoreholeGroups.HiddenGroups = hiddenGroups;
					state.LastUpdated = DateTime.Now;
	                return state;
				}

                case nameof(FetchBoreholeGroupsFailed):
				{
					var fetchBoreholeGroupsFailed = message.To<FetchBoreholeGroupsFailed>();
					
	                if (fetchBoreholeGroupsFailed.ProjectId == state._id)
	                {
						state.BoreholeGroups.ErrorMessage = fetchBoreholeGroupsFailed.Exception.NiceMessage();
						state.BoreholeGroups.IsFetching = false;
	                }
	                return state;
				}

                case (nameof(FetchBoreholesStarted)):
					var fetchBoreholesStarted = message.To<FetchBoreholesStarted>();

					if (fetchBoreholesStarted.ProjectId == state._id)
					{
						// Clears ErrorMessage. That field is shared with the alias fetch, so this
						// start also clears an alias fetch error.
						state.IsFetchingBoreholes = true;
						state.ErrorMessage = null;
					}
					return state;

				case nameof(FetchBoreholesSuccess):

					var fetchBoreholesCompleted = message.To<FetchBoreholesSuccess>();

					if (fetchBoreholesCompleted.ProjectId == state._id)
					{
						// The new dictionary is filled first and assigned after the loop, so the
						// TryGetValue lookups below still read the old borehole states.
						var boreholes = new Dictionary<string, BoreholeState>();

						foreach (var borehole in fetchBoreholesCompleted.Boreholes)
						{
							// The existing BoreholeState is reused so that data fetched on its own
							// (reports, capture details, availability) survives a refetch.
							// Boreholes missing from the new list are dropped, because the
							// dictionary is rebuilt.
							BoreholeState boreholeState = null;
							// With a null Boreholes the ?. skips the lookup, so every borehole
							// starts as a new BoreholeState.
							state.Boreholes?.TryGetValue(borehole._id, out boreholeState);

							if (boreholeState == null)
							{
								boreholeState = new BoreholeState();
							}

							boreholeState.ProjectId = borehole.ProjectId;
							boreholeState._id = borehole._id;
							// A non-empty alias takes the place of the borehole name.
							boreholeState.Name = string.IsNullOrEmpty(borehole.BoreholeAlias) ? borehole.BoreholeName : borehole.BoreholeAlias;
							boreholeState.HasProducts = borehole.HasProducts;
							boreholeState.BoxCount = borehole.BoxCount;
							boreholeState.OverallStartDepth = borehole.FromDepth;
							boreholeState.OverallEndDepth = borehole.ToDepth;
                            // Keeps two decimal places by cutting, not rounding: a depth of
                            // 123.4567 becomes 123.45, and -1.239 becomes -1.23. BoreholeDepth
                            // must have a value here, or reading .Value throws.
                            boreholeState.OverallDepth = Math.Truncate(borehole.BoreholeDepth.Value * 100) / 100;
							// CapturedLength is worked out after the depth fields, because the
							// helper receives boreholeState, which already holds the new values.
							boreholeState.CapturedLength = CapturedLengthHelpers.UpdateCapturedLength(borehole.CapturedLength, boreholeState);
							boreholeState.IsInFeet = borehole.InFeet;

							boreholeState.LastFetchDate = fetchBoreholesCompleted.AtTime;

							// Either of the two feet flags is enough to set feet. A true Infeet
							// wins over a false InFeet.
							if (borehole.Infeet)
							{
								boreholeState.IsInFeet = true;
							}

							// Add throws if the response holds the same _id twice.
							boreholes.Add(borehole._id, boreholeState);
						}

						// Replacing the dictionary drops boreholes the server no longer returns,
						// together with any reports and availability they held.
						state.Boreholes = boreholes;
						state.IsFetchingBoreholes = false;

						// The groups are sorted again against the new borehole set, so a group's
						// visibility follows the boreholes loaded now.
						var groups = state.BoreholeGroups.VisibleGroups.Union(state.BoreholeGroups.HiddenGroups).ToList<BoreholeGroups>();
						var visibleGroups = new List<BoreholeGroups>();
						var hiddenGroups = new List<BoreholeGroups>();

						foreach (var boreholeGroup in groups)
						{
							// If we have one borehole from this group in the mosaic, this group should be visible.
							if (boreholeGroup.Boreholes.Any(x => boreholes.ContainsKey(x.boreholeId)))
							{
								visibleGroups.Add(boreholeGroup);
							}
							else
							{
								hiddenGroups.Add(boreholeGroup);
							}
						}

						state.BoreholeGroups.VisibleGroups = visibleGroups;
						state.BoreholeGroups.HiddenGroups = hiddenGroups;

						state.LastUpdated = DateTime.Now;
					}
					return state;

				case nameof(FetchBoreholesFailed):
					var fetchBoreholesFailedMessage = message.To<FetchBoreholesFailed>();

					if (fetchBoreholesFailedMessage.ProjectId == state._id)
	                {
						// Applies only to this project's fetch. The boreholes already loaded stay
						// in place.
						state.ErrorMessage = fetchBoreholesFailedMessage.Exception.NiceMessage();
						state.IsFetchingBoreholes = false;
					}
					return state;

				case nameof(FetchProjectReportsStarted):
					// Starting a project report fetch clears the error but keeps the existing
					// ProductDictionary until the success case replaces it.
					state.ProjectReportStatus.IsFetching = true;
					state.ProjectReportStatus.ErrorMessage = null;
					return state;

                case nameof(FetchBoreholeReportsSuccess):
                {
                    var boreholeReportsSuccessMessage = message.To<FetchBoreholeReportsSuccess>();

					// Report products are merged into the project's ProductDictionary, keyed by
					// file type id. Each report type takes its key from the first file group that
					// has a FileTypeId.
					var productDict = state.ProjectReportStatus.ProductDictionary;
					if (productDict == null)
					{
						productDict = new Dictionary<string, ProjectReportProducts>();
						state.ProjectReportStatus.ProductDictionary = productDict;
					}

                    // Flattens every report category into one list of report types, so types from
                    // all categories are merged into the same dictionary.
                    var bands = boreholeReportsSuccessMessage.Products.ReportCategories.SelectMany(x => x.Reports).ToList();

                    foreach (BoreholeReportType type in bands)
                    {
                        // Reset for each report type. A type resolves its dictionary key once,
                        // from its first file group with a FileTypeId, and every later group of
                        // that type is filed under that key.
                        var productId = (string)null;

                        // A fresh holder is stored only when the key is new. An existing key swaps
                        // in the stored entry, and its interval lists are extended.
                        var projectProducts = new ProjectReportProducts();

                        foreach (var reportInterval in type.Intervals)
                        {
							// Each interval is keyed by IntervalTitle, or by the interval number
							// in invariant culture so the key doesn't change with locale. If
							// neither exists, the file group is skipped and the next one tries
							// again.
							var currentKey = (string)null;
                            // The key and the list are reset for each interval, so entries never
                            // move between intervals.
                            var reportInfoForThisInterval = new List<BoreholeReportInfo>();

							foreach (var reportFileGroup in reportInterval.ReportFileGroups)
							{
	                            if (reportFileGroup?.File?.FileTypeId != null)
	                            {
	                                if (productId == null)
	                                {
										productId = reportFileGroup.File.FileTypeId.ToString();

	                                    if (!productDict.ContainsKey(productId))
	                                    {
	                                        productDict[productId] = projectProducts;

	                                        projectProducts.Intervals = new Dictionary<string, IEnumerable<BoreholeReportInfo>>();
	                                        projectProducts.Name = type.AliasName ?? type.Name;
	                                        projectProducts.ReportType = reportFileGroup.GetCorrectReportType();
	                                    }
	                                    else
	                                    {
	                                        projectProducts = productDict[productId];
	                                    }
	                                }

	                                if (currentKey == null)
	                                {
										currentKey = reportFileGroup.IntervalTitle ?? reportInterval.Interval?.ToString(CultureInfo.InvariantCulture);

										if (currentKey == null)
										{
											// Leaves currentKey null, so the next file group of
											// this interval has another go at finding a key.
											continue;
										}

	                                    if (projectProducts.Intervals.ContainsKey(currentKey))
	                                    {
	                                        // The stored entries are copied into a list that takes
	                                        // their place, so the entries added below are kept.
	                                        reportInfoForThisInterval = projectProducts.Intervals[currentKey].ToList();
	                                        projectProducts.Intervals[currentKey] = reportInfoForThisInterval;
	                                    }
	                                    else
	                                    {
	                                        projectProducts.Intervals[currentKey] = reportInfoForThisInterval;
	                                    }
	                                }

	                                // The numeric SensorType is cast to Sensor. Matching below
	                                // uses the cast value.
	                                var sensor = (Sensor)reportFileGroup.SensorType;

                                        // One entry per borehole and sensor in each interval. A
                                        // repeat updates the file references and the modified date
                                        // instead of adding a second entry.
                                        var matchingBand = reportInfoForThisInterval
	                                    .FirstOrDefault(x => x.BoreholeId == reportFileGroup.BoreholeId && x.SensorId == sensor);

	                                // A new entry takes its BoreholeId from the message, while the
	                                // match above compares with the file group's BoreholeId.
	                                if (matchingBand == null)
	                                {
	                                    reportInfoForThisInterval.Add(new BoreholeReportInfo
	                                    {
	                                        BoreholeId = boreholeReportsSuccessMessage.BoreholeId,
	                                        DateModified = reportFileGroup.ModifiedDate,
	                                        FileGroupId = reportFileGroup.FileGroupId.ToString(),
	                                        FileId = reportFileGroup.File.FileId,
	                                        SensorId = sensor
	                                    });
	                                }
	                                else
	                                {
	                                    matchingBand.FileGroupId = reportFileGroup.FileGroupId.ToString();
	                                    matchingBand.FileId = reportFileGroup.File.FileId;
										matchingBand.DateModified = reportFileGroup.ModifiedDate;
	                                }
								}
                            }
                        }
                    }
                    // After the merge the message also goes to the sub-states and boreholes, so
                    // each borehole can store its own reports.
                    return ReduceSubStates(state, message);
                }

				case nameof(FetchProjectReportsSucceeded):
					var fetchReportsCompleted = message.To<FetchProjectReportsSucceeded>();

					state.ProjectReportStatus.IsFetching = false;
					state.ProjectReportStatus.ErrorMessage = null;
					state.ProjectReportStatus.LastUpdated = fetchReportsCompleted.AtTime;

					// A full project fetch replaces the whole dictionary, dropping anything merged
					// in from per-borehole fetches.
					state.ProjectReportStatus.ProductDictionary = fetchReportsCompleted.FileTypes;

					return state;

				case nameof(FetchProjectReportsFailed):
					var fetchReportsFailedMessage = message.To<FetchProjectReportsFailed>();

					state.ProjectReportStatus.IsFetching = false;
					// The fetch flag is cleared and the error set, while the previous
					// ProductDictionary stays in place.
					state.ProjectReportStatus.ErrorMessage = fetchReportsFailedMessage.Exception.NiceMessage();

					return state;

				case nameof(AddReportToWorkspaceMessage):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var reportToAdd = message.To<AddReportToWorkspaceMessage>();

						if(reportToAdd.IntervalName == null)
						{
							return state;
						}

						// Interval names are written in the invariant culture ("0.5"), so they are
						// read back in it. A name that is not a number, like a custom interval's
						// "abc", keeps the 0.1 start value.
						var range = 0.1d;
						if (double.TryParse(reportToAdd.IntervalName, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedRange))
						{
							range = parsedRange;
						}

						// The graphs are edited in a new list and assigned back, so Graphs gets a
						// new reference that views can compare.
						var graphs = state.SelectedWorkspace.Graphs.ToList();
						var existing = graphs.FirstOrDefault(x => x.UniqueId == reportToAdd.UniqueId);

						if (existing != null)
						{
							graphs.Remove(existing);
						}

						// The new report takes its UniqueId, product, sensor, parsed range and
						// report type from the message. SelectedSeries and Settings are then
						// copied over as they stand.
						var workspaceReport = new WorkspaceReport(reportToAdd.UniqueId, reportToAdd.ProductId, reportToAdd.Sensor, range, reportToAdd.ReportType);
						workspaceReport.SelectedSeries = reportToAdd.SelectedSeries;
						workspaceReport.Settings = reportToAdd.Settings;
						// A replaced report is removed first, so it moves to the end. With three
						// other graphs it gets Order 3.
						workspaceReport.Order = graphs.Count;
						graphs.Add(workspaceReport);

						state.SelectedWorkspace.Graphs = graphs;
						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case nameof(AddImportedReportToWorkspaceMessage):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var importedReportToAdd = message.To<AddImportedReportToWorkspaceMessage>();

						// Imported reports are kept as plain name strings. A blank name is
						// ignored, and a name already present leaves the list unchanged without
						// stamping WorkspacesChanged.
						if (string.IsNullOrWhiteSpace(importedReportToAdd.ReportName))
						{
							return state;
						}

						var importedReports = state.SelectedWorkspace.ImportedReports.ToList();
						var existingImportedReport = importedReports.FirstOrDefault(x => x == importedReportToAdd.ReportName);

						if (existingImportedReport == null)
						{
							importedReports.Add(importedReportToAdd.ReportName);
							state.SelectedWorkspace.ImportedReports = importedReports;
							state.WorkspacesChanged = DateTime.Now;
						}
					}
					return state;

				case nameof(RemoveImportedReportFromWorkspace):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						// Removal is by name string. The list is always rebuilt and
						// WorkspacesChanged stamped, even when the name was not present.
						var importedReportToRemoveId = message.To<RemoveImportedReportFromWorkspace>().UniqueId;

						state.SelectedWorkspace.ImportedReports = state.SelectedWorkspace.ImportedReports.Where(x => x != importedReportToRemoveId).ToList();
						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case nameof(RemoveReportFromWorkspace):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}


						var reportToRemoveId = message.To<RemoveReportFromWorkspace>().UniqueId;

						state.SelectedWorkspace.Graphs = state.SelectedWorkspace.Graphs.Where(x => x.UniqueId != reportToRemoveId).ToList();

						// Worked example: orders 0, 2 and 5 left after a removal become 0, 1 and
						// 2.
						var order = 0;

						// The remaining graphs are renumbered 0..n-1 in their old relative order,
						// so removing one leaves no gap.
						foreach (var graph in state.SelectedWorkspace.Graphs.OrderBy(x => x.Order).ToList())
						{
							graph.Order = order;
							order++;
						}

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;
				
				case nameof(ChangeSelectedSeriesForReportMessage):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var reportIdForSeriesChange = message.To<ChangeSelectedSeriesForReportMessage>().UniqueId;
						var workspaceReportForSeriesChange = state.SelectedWorkspace?.Graphs.FirstOrDefault(x => x.UniqueId == reportIdForSeriesChange);

						if (workspaceReportForSeriesChange == null)
						{
							return state;
						}

						var seriesName = message.To<ChangeSelectedSeriesForReportMessage>().SeriesName;

						// Choosing the series that is already selected returns early, so the
						// visible and hidden lists survive and nothing is stamped.
						if (workspaceReportForSeriesChange.SelectedSeries == seriesName)
						{
							return state;
						}

						workspaceReportForSeriesChange.SelectedSeries = seriesName;
						// The visible and hidden series lists refer to the old series, so both are
						// cleared when the series changes.
						workspaceReportForSeriesChange.VisibleSeries.Clear();
						workspaceReportForSeriesChange.HiddenSeries.Clear();

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case nameof(ChangeSeriesVisibilityForReportMessage):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var changeSeriesVisibilityMessage = message.To<ChangeSeriesVisibilityForReportMessage>();
						var reportIdForSeriesVisibilityChange = changeSeriesVisibilityMessage.UniqueId;
						var workspaceReportForSeriesVisibility = state.SelectedWorkspace?.Graphs.FirstOrDefault(x => x.UniqueId == reportIdForSeriesVisibilityChange);

						// Each branch adds the name to one list and removes it from the other, so
						// a name is never in both. A blank name or unknown report changes nothing,
						// but WorkspacesChanged is still stamped.
						if (workspaceReportForSeriesVisibility != null && !string.IsNullOrWhiteSpace(changeSeriesVisibilityMessage.SeriesName))
						{
							if (changeSeriesVisibilityMessage.Visible)
							{
								if (!workspaceReportForSeriesVisibility.VisibleSeries.Contains(changeSeriesVisibilityMessage.SeriesName))
								{
									workspaceReportForSeriesVisibility.VisibleSeries.Add(changeSeriesVisibilityMessage.SeriesName);
								}
								if (workspaceReportForSeriesVisibility.HiddenSeries.Contains(changeSeriesVisibilityMessage.SeriesName))
								{
									workspaceReportForSeriesVisibility.HiddenSeries.Remove(changeSeriesVisibilityMessage.SeriesName);
								}
							}
							else
							{
								if (workspaceReportForSeriesVisibility.VisibleSeries.Contains(changeSeriesVisibilityMessage.SeriesName))
								{
									workspaceReportForSeriesVisibility.VisibleSeries.Remove(changeSeriesVisibilityMessage.SeriesName);
								}
								if (!workspaceReportForSeriesVisibility.HiddenSeries.Contains(changeSeriesVisibilityMessage.SeriesName))
								{
									workspaceReportForSeriesVisibility.HiddenSeries.Add(changeSeriesVisibilityMessage.SeriesName);
								}
							}
						}
						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(ChangeReportNameForWorkspaceMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var changeReportTitleMessage = message.To<ChangeReportNameForWorkspaceMessage>();
						var reportIdForTitleChange = changeReportTitleMessage.UniqueId;
						var workspaceReportForTitleChange = state.SelectedWorkspace?.Graphs.FirstOrDefault(x => x.UniqueId == reportIdForTitleChange);

						if (workspaceReportForTitleChange != null)
						{
							// A blank or whitespace title is stored as null, not as an empty
							// string.
							workspaceReportForTitleChange.Title = string.IsNullOrWhiteSpace(changeReportTitleMessage.Title) ? null : changeReportTitleMessage.Title;
						}

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(ChangeReportDescriptionForWorkspaceMessage)):
                    if (state.Selected)
                    {
                        if (state.SelectedWorkspace == null)
                        {
                            return state;
                        }

                        var changeReportDescriptionMessage = message.To<ChangeReportDescriptionForWorkspaceMessage>();
                        var reportIdForTitleChange = changeReportDescriptionMessage.UniqueId;
                        var workspaceReportForTitleChange = state.SelectedWorkspace?.Graphs.FirstOrDefault(x => x.UniqueId == reportIdForTitleChange);

                        if (workspaceReportForTitleChange != null)
                        {
                            // As with the title, a blank description is stored as null.
                            workspaceReportForTitleChange.ReportDescription = string.IsNullOrWhiteSpace(changeReportDescriptionMessage.ReportDescription) ? null : changeReportDescriptionMessage.ReportDescription;
                        }

                        state.WorkspacesChanged = DateTime.Now;
                    }
                    return state;

                case (nameof(ChangeIntervalForReportMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var reportIdForIntervalChange = message.To<ChangeIntervalForReportMessage>().UniqueId;
						var workspaceReportForIntervalChange = state.SelectedWorkspace?.Graphs.FirstOrDefault(x => x.UniqueId == reportIdForIntervalChange);

						if (workspaceReportForIntervalChange != null)
						{
							// The interval is replaced as it stands. It is not parsed the way
							// AddReportToWorkspaceMessage parses IntervalName.
							workspaceReportForIntervalChange.Interval = message.To<ChangeIntervalForReportMessage>().Interval;
						}

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;
				
				case (nameof(ChangeGraphTypeForReportMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var reportIdForGraphChange = message.To<ChangeGraphTypeForReportMessage>().UniqueId;
						var workspaceReportForGraphChange = state.SelectedWorkspace?.Graphs.FirstOrDefault(x => x.UniqueId == reportIdForGraphChange);

						if (workspaceReportForGraphChange != null)
						{
							// Settings is assumed to exist on the report; only GraphType is
							// changed.
							workspaceReportForGraphChange.Settings.GraphType = message.To<ChangeGraphTypeForReportMessage>().GraphType;
						}

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;
				
				case (nameof(ChangeSettingsForReportMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var reportIdForSettingsChange = message.To<ChangeSettingsForReportMessage>().UniqueId;
						var workspaceReportForSettingsChange = state.SelectedWorkspace?.Graphs.FirstOrDefault(x => x.UniqueId == reportIdForSettingsChange);

						// Copies eight display flags from the message's report model onto the
						// stored settings. WorkspacesChanged is stamped only when both the report
						// and the model are found.
						if (workspaceReportForSettingsChange != null && message.To<ChangeSettingsForReportMessage>().Report?.Report != null)
						{
                            var item = message.To<ChangeSettingsForReportMessage>();
                            workspaceReportForSettingsChange.Settings.Normalize = item.Report.Report.Normalize;
                            workspaceReportForSettingsChange.Settings.ShowStatistics = item.Report.Report.ShowStatistics;
							workspaceReportForSettingsChange.Settings.OverrideGraphColours = item.Report.Report.OverrideGraphColours;
							workspaceReportForSettingsChange.Settings.ShowVerticalLines = item.Report.Report.ShowVerticalLines;
							workspaceReportForSettingsChange.Settings.ShowRangeHeatmap = item.Report.Report.ShowRangeHeatmap;
							workspaceReportForSettingsChange.Settings.FillReport = item.Report.Report.FillReport;
							workspaceReportForSettingsChange.Settings.Heatmap = item.Report.Report.Heatmap;
							workspaceReportForSettingsChange.Settings.BubbleSize = item.Report.Report.BubbleSize;
                            state.WorkspacesChanged = DateTime.Now;
						}
					}
					return state;

                case (nameof(ChangeSettingsForSegmentReportMessage)):
                    if (state.Selected)
                    {
                        if (state.SelectedWorkspace == null)
                        {
                            return state;
                        }

                        var reportIdForSettingsChange = message.To<ChangeSettingsForSegmentReportMessage>().UniqueId;
                        var workspaceReportForSettingsChange = state.SelectedWorkspace?.Graphs.FirstOrDefault(x => x.UniqueId == reportIdForSettingsChange);

                        if (workspaceReportForSettingsChange != null && message.To<ChangeSettingsForSegmentReportMessage>().Report?.Report != null)
                        {
                            // The segment form copies seven of the same flags and leaves
                            // BubbleSize as it was. The inner null check repeats the outer one.
                            var model = message.To<ChangeSettingsForSegmentReportMessage>()?.Report;
                            if (model != null)
                            {
                                workspaceReportForSettingsChange.Settings.Normalize = model.Report.Normalize;
                                workspaceReportForSettingsChange.Settings.ShowStatistics = model.Report.ShowStatistics;
                                workspaceReportForSettingsChange.Settings.OverrideGraphColours = model.Report.OverrideGraphColours;
								workspaceReportForSettingsChange.Settings.ShowVerticalLines = model.Report.ShowVerticalLines;
                                workspaceReportForSettingsChange.Settings.ShowRangeHeatmap = model.Report.ShowRangeHeatmap;
                                workspaceReportForSettingsChange.Settings.FillReport = model.Report.FillReport;
                                workspaceReportForSettingsChange.Settings.Heatmap = model.Report.Heatmap;
                                state.WorkspacesChanged = DateTime.Now;
                            }                            
                        }
                    }
                    return state;

                case (nameof(UpdateCategorizationSettingsForReportMessage)):
                    if (state.Selected)
                    {
                        if (state.SelectedWorkspace == null)
                        {
                            return state;
                        }

                        var id = message.To<UpdateCategorizationSettingsForReportMessage>().UniqueId;
                        var workspaceReport = state.SelectedWorkspace?.Graphs.FirstOrDefault(x => x.UniqueId == id);

                        if (workspaceReport != null)
                        {
                            var settings = message.To<UpdateCategorizationSettingsForReportMessage>().Settings;
                            // AddOrReplace returns a flag, and WorkspacesChanged is stamped only
                            // when it is true.
                            if (workspaceReport.CategorizationSettings.AddOrReplace(settings))
                            {
                                state.WorkspacesChanged = DateTime.Now;
                            }
                        }
                    }
                    return state;

                case (nameof(UpdateOverrideGraphColoursSettingsForReportMessage)):
                    if (state.Selected)
                    {
                        if (state.SelectedWorkspace == null)
                        {
                            return state;
                        }

                        var id = message.To<UpdateOverrideGraphColoursSettingsForReportMessage>().UniqueId;
                        var workspaceReport = state.SelectedWorkspace?.Graphs.FirstOrDefault(x => x.UniqueId == id);

                        if (workspaceReport != null)
                        {
                            var settings = message.To<UpdateOverrideGraphColoursSettingsForReportMessage>().Settings;

                            // The settings object is stored as it arrives, and the bool below is
                            // derived from it, so the two always agree after this case.
                            workspaceReport.Settings.OverrideGraphColorsSettings = settings;
                            // Passing null settings turns the colour override off.
                            workspaceReport.Settings.OverrideGraphColours = settings != null;
                            state.WorkspacesChanged = DateTime.Now;
                        }
                    }
                    return state;

                case (nameof(ChangeLinkedDepthReportForReportMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						// The message's InstanceId is matched against graph UniqueId. A null
						// LinkedInstanceId removes the link, and anything else stores the instance
						// id with its name.
						var reportIdForLinkedDepthReportChange = message.To<ChangeLinkedDepthReportForReportMessage>().InstanceId;
						var workspaceReportForLinkedDepthReportChange = state.SelectedWorkspace?.Graphs.FirstOrDefault(x => x.UniqueId == reportIdForLinkedDepthReportChange);

						if (workspaceReportForLinkedDepthReportChange != null)
						{
							var changeLinkedDepthReportMessage = message.To<ChangeLinkedDepthReportForReportMessage>();
							if (changeLinkedDepthReportMessage.LinkedInstanceId != null)
							{
								workspaceReportForLinkedDepthReportChange.Settings.LinkedReport = new LinkedReportIdentifier { InstanceId = changeLinkedDepthReportMessage.LinkedInstanceId, Name = changeLinkedDepthReportMessage.LinkedName };
							}
							else
							{
								workspaceReportForLinkedDepthReportChange.Settings.LinkedReport = null;
							}
							state.WorkspacesChanged = DateTime.Now;
						}
					}
					return state;

                case (nameof(SelectProject)):
					var existingSelectState = state.Selected;
					// Every project handles SelectProject, so the old selection is cleared and the
					// new one starts with an empty workspace. Only one project stays selected.
					state.Selected = (message.To<SelectProject>()).ProjectId == state._id;

					// Losing selection drops all workspace edit state. Gaining it shows
					// EmptyWorkspace and leaves OriginalSelectedWorkspace as it was. A project
					// that stays selected is not touched, so selecting the same project again
					// keeps its current workspace.
					if (existingSelectState == true && state.Selected == false)
					{
						state.OriginalSelectedWorkspace = null;
						state.SelectedWorkspace = null;
						state.IsEditingWorkspace = false;
						state.IsBusySavingWorkspace = false;
						state.WorkspaceSaveErrorMessage = null;
                    } else if (existingSelectState == false && state.Selected == true)
                    {
                        state.SelectedWorkspace = WorkspaceDTO.EmptyWorkspace;
                    }

                    return state;

				case (nameof(UnselectProject)):
					if (state.Selected)
					{
						// Unlike SelectProject, this leaves IsBusySavingWorkspace and
						// WorkspaceSaveErrorMessage unchanged.
						state.Selected = false;
						state.OriginalSelectedWorkspace = null;
						// Original was just set to null, so this always sets the selection to
						// null.
						state.SelectedWorkspace = state.OriginalSelectedWorkspace?.Copy();
						state.IsEditingWorkspace = false;

						state.WorkspacesChanged = DateTime.Now;
					}

					return state;

				case nameof(SaveWorkspaceStarted):
					state.WorkspaceSaveErrorMessage = null;
					// Runs without a Selected check. The WorkspacesChanged stamp lets views show
					// the busy state.
					state.IsBusySavingWorkspace = true;
					state.WorkspacesChanged = DateTime.Now;

					return state;

				case nameof(SaveWorkspaceSuccess):
					var saveWorkspaceSucceeded = message.To<SaveWorkspaceSuccess>();

					// A saved workspace takes the place of any entry with the same id and is moved
					// to the end. Editing stays open only for newly created workspaces.
					var existingWorkspaces = state.Workspaces.Where(x => x._id != saveWorkspaceSucceeded.Workspace._id).ToList();
					existingWorkspaces.Add(saveWorkspaceSucceeded.Workspace);

					state.Workspaces = existingWorkspaces;

					state.OriginalSelectedWorkspace = saveWorkspaceSucceeded.Workspace;
					// The selection is reset to a new copy of the saved workspace. Any edits made
					// to SelectedWorkspace while the save was in progress are replaced by this
					// copy.
					state.SelectedWorkspace = state.OriginalSelectedWorkspace.Copy();
					state.IsEditingWorkspace = saveWorkspaceSucceeded.New;
					state.WorkspaceSaveErrorMessage = null;
					state.IsBusySavingWorkspace = false;

					state.WorkspaceData.LastUpdated = saveWorkspaceSucceeded.AtTime;
					state.WorkspacesChanged = DateTime.Now;

					return state;

				case nameof(SaveWorkspaceFailed):
					var failedMessage = message.To<SaveWorkspaceFailed>();
					state.WorkspaceSaveErrorMessage = failedMessage.Exception.NiceMessage();
					state.IsBusySavingWorkspace = false;

					state.WorkspacesChanged = DateTime.Now;
					return state;
				
				case nameof(FetchWorkspacesStarted):
					state.WorkspaceData.IsFetching = true;
					state.WorkspaceData.ErrorMessage = null;

					state.WorkspacesChanged = DateTime.Now;
					return state;
				
				case nameof(FetchWorkspacesSuccess):
					var fetchWorkspacesSuccess = message.To<FetchWorkspacesSuccess>();

					state.WorkspaceData.IsFetching = false;
					state.WorkspaceData.ErrorMessage = null;
					state.WorkspaceData.LastUpdated = fetchWorkspacesSuccess.AtTime;

					// The new list replaces Workspaces. OriginalSelectedWorkspace and
					// SelectedWorkspace keep pointing at objects from before the fetch.
					state.Workspaces = fetchWorkspacesSuccess.Workspaces.ToList();

					state.WorkspacesChanged = DateTime.Now;
					return state;

				case nameof(FetchWorkspacesFailed):
					var fetchWorkspacesFailed = message.To<FetchWorkspacesFailed>();

					state.WorkspaceData.ErrorMessage = fetchWorkspacesFailed.Exception.NiceMessage();
					state.WorkspaceData.IsFetching = false;

					state.WorkspacesChanged = DateTime.Now;
					return state;
				
				case (nameof(StartWorkspaceEditMessage)):
					// Only raises the flag. The workspace itself is not copied or changed.
					state.IsEditingWorkspace = true;
					state.WorkspacesChanged = DateTime.Now;

					return state;

				case (nameof(CancelWorkspaceEditMessage)):
					// Cancelling does not restore SelectedWorkspace from
					// OriginalSelectedWorkspace, so unsaved edits remain in the selection.
					state.IsEditingWorkspace = false;
					state.WorkspaceSaveErrorMessage = null;
					state.IsBusySavingWorkspace = false;
					state.WorkspacesChanged = DateTime.Now;

					return state;

				case (nameof(FillReportMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var fillReportMessage = message.To<FillReportMessage>();
						var reportToBeFilled = state.SelectedWorkspace.Graphs.FirstOrDefault(x => x.UniqueId == fillReportMessage.UniqueId);

						if (reportToBeFilled == null)
						{
							return state;
						}

						// Sets FillReport on a single report. The settings cases above set it
						// together with the other flags.
						reportToBeFilled.Settings.FillReport = fillReportMessage.FillReport;
						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(UseUniqueReportColoursMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var useUniqueReportColoursMessage = message.To<UseUniqueReportColoursMessage>();
						var reportForColours = state.SelectedWorkspace.Graphs.FirstOrDefault(x => x.UniqueId == useUniqueReportColoursMessage.UniqueId);

						if (reportForColours == null)
						{
							return state;
						}

						// An unknown report returns early without stamping, unlike the title and
						// interval cases.
						reportForColours.UseUniqueColours = useUniqueReportColoursMessage.UniqueColours;
						state.WorkspacesChanged = DateTime.Now;
					}

					return state;

				case (nameof(ChangeReportVisibilityForWorkspaceMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var changeReportVisibilityMessage = message.To<ChangeReportVisibilityForWorkspaceMessage>();
						var reportForVisibilityChange = state.SelectedWorkspace.Graphs.FirstOrDefault(x => x.UniqueId == changeReportVisibilityMessage.UniqueId);

						if (reportForVisibilityChange == null)
						{
							return state;
						}

						// Only IsVisible changes, so the report keeps its Order and place in the
						// list.
						reportForVisibilityChange.IsVisible = changeReportVisibilityMessage.IsVisible;
						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(ToggleReportLegendMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var toggleReportLegendMessage = message.To<ToggleReportLegendMessage>();
						var reportForLegendChange = state.SelectedWorkspace.Graphs.FirstOrDefault(x => x.UniqueId == toggleReportLegendMessage.UniqueId);

						if (reportForLegendChange == null)
						{
							return state;
						}

						// Every toggle sets OverrideLegend to true, and no case shown here resets
						// it.
						reportForLegendChange.OverrideLegend = true;
						reportForLegendChange.OverrideLegendValue = toggleReportLegendMessage.ShowLegend;

						state.WorkspacesChanged = DateTime.Now;
					}

					return state;

				case (nameof(Mosaic.Messages.LimitToImageDisplayDepthMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var limitToImageDisplayDepthMessage = message.To<Mosaic.Messages.LimitToImageDisplayDepthMessage>();

						// Options is created when missing, so this case can run on a workspace
						// without options.
						var options = state.SelectedWorkspace.Options ?? new WorkspaceOptionsDTO();
						options.FocusImageDepth = limitToImageDisplayDepthMessage.LimitToImageData;
						state.SelectedWorkspace.Options = options;

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(ShowCrossReportMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var showCrossReportMessage = message.To<ShowCrossReportMessage>();

						// Only one cross report is held per workspace, so showing a new config
						// replaces any earlier one.
						state.SelectedWorkspace.CrossReport = showCrossReportMessage.Config;
						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(RemoveCrossReportMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						state.SelectedWorkspace.CrossReport = null;
						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(ShowBoundaryLayerMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var showBoundaryLayerMessage = message.To<ShowBoundaryLayerMessage>();

						// As with the cross report, a single boundary layer config is held, and
						// showing one replaces the last.
						state.SelectedWorkspace.BoundaryLayerConfig = showBoundaryLayerMessage.Config;
						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(RemoveBoundaryLayerMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						state.SelectedWorkspace.BoundaryLayerConfig = null;
						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(ChangeBoundaryLayerOpacity)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						// With no boundary layer config the opacity is dropped and nothing is
						// stamped.
						if (state.SelectedWorkspace.BoundaryLayerConfig != null)
						{
							var changeBoundaryLayerOpacityMessage = message.To<ChangeBoundaryLayerOpacity>();

							state.SelectedWorkspace.BoundaryLayerConfig.Opacity = changeBoundaryLayerOpacityMessage.Opacity;
							state.WorkspacesChanged = DateTime.Now;
						}
					}
					return state;

				case (nameof(AddAnnotationGroupToWorkspaceMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var addAnnotationGroupMessage = message.To<AddAnnotationGroupToWorkspaceMessage>();

						if (state.SelectedWorkspace.BoundaryDataReports == null)
						{
							// The list is created on first use. Groups are appended without a
							// duplicate check, so adding the same config twice gives two entries.
							state.SelectedWorkspace.BoundaryDataReports = new List<BoundaryViewConfig> { };
						}

						state.SelectedWorkspace.BoundaryDataReports.Add(addAnnotationGroupMessage.Config);
						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(RemoveAnnotationGroupFromWorkspaceMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						if (state.SelectedWorkspace.BoundaryDataReports == null)
						{
							return state;
						}

						var removeAnnotationGroupMessage = message.To<RemoveAnnotationGroupFromWorkspaceMessage>();

						// Matched by the config's UniqueId, so every entry with that id is
						// removed.
						state.SelectedWorkspace.BoundaryDataReports = state.SelectedWorkspace.BoundaryDataReports.Where(x => x.UniqueId != removeAnnotationGroupMessage.Config.UniqueId).ToList();
						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case nameof(SelectLinkMessage):
					if (state.Selected)
					{
						var selectLinkMessage = message.To<SelectLinkMessage>();

						var sharedView = selectLinkMessage.SharedView;

						if (sharedView != null)
						{
							state.OriginalSelectedWorkspace = WorkspaceDTO.EmptyWorkspace;

							var workspace = sharedView.ViewData.Copy();
							// The prefix keeps ids from shared views apart from saved workspace
							// ids. Layers with Order 0 are dropped.
							workspace._id = WorkspaceDTO.ShareIdPrefix + sharedView._id;
							// Options are reset to a new default object instead of the shared
							// view's, a null name becomes "Weblink", and the description is
							// blanked. OriginalSelectedWorkspace becomes EmptyWorkspace, not the
							// shared data.
							workspace.Options = new WorkspaceOptionsDTO();
							workspace.Title = sharedView.Name ?? "Weblink";
							workspace.Description = "";
							workspace.Layers = workspace.Layers.Where(x => x.Order != 0).ToList();

							state.SelectedWorkspace = workspace;
							state.WorkspacesChanged = DateTime.Now;
						}
					}

					return state;

				case nameof(AliasSeriesForWorkspaceMessage):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var aliasSeriesMessage = message.To<AliasSeriesForWorkspaceMessage>();

						// SetSeries receives the series key, the original name and the new and
						// previous workspace series together.
						state.SelectedWorkspace.SetSeries(aliasSeriesMessage.SeriesKey, aliasSeriesMessage.OriginalSeriesName, aliasSeriesMessage.WorkspaceSeries, aliasSeriesMessage.PreviousWorkspaceSeries);

						state.WorkspacesChanged = DateTime.Now;
					}

					return state;

				case (nameof(RemoveSeriesAliasFromWorkspaceMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace?.Series == null)
						{
							return state;
						}

						var removeSeriesAliasMessage = message.To<RemoveSeriesAliasFromWorkspaceMessage>();

						// Series is keyed by series, and only a key that is present is removed and
						// stamped.
						if (state.SelectedWorkspace.Series.ContainsKey(removeSeriesAliasMessage.Series))
						{
							state.SelectedWorkspace.Series.Remove(removeSeriesAliasMessage.Series);
							state.WorkspacesChanged = DateTime.Now;
						}
					}

					return state;

                case (nameof(ReorderReportsMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var reorderReportMessage = message.To<ReorderReportsMessage>();

						// Equal ids mean a report dropped onto itself, which leaves the order
						// alone.
						if (reorderReportMessage.PlaceAfterId == reorderReportMessage.PlaceBeforeId)
						{
							return state;
						}

						var draggedReport = state.SelectedWorkspace.Graphs.FirstOrDefault(x => x.UniqueId == reorderReportMessage.PlaceBeforeId);

						if (draggedReport == null)
						{
							return state;
						}

						// Worked example: A0, B1, C2 and D3, with D dragged (PlaceBeforeId D) and
						// PlaceAfterId B. A gets 0; at B, D gets 1 and B gets 2; C gets 3; D's old
						// slot is skipped. Sorting gives A, D, B, C.
						var order = 0;

						// Walks graphs in list order and gives each a new Order. The dragged
						// report takes the slot just before the report whose id is PlaceAfterId
						// and is skipped at its old position. If PlaceAfterId matches no report,
						// the dragged report keeps its old Order and may share a value with
						// another report.
						foreach (var report in state.SelectedWorkspace.Graphs)
						{
							if (draggedReport != report)
							{
								if (report.UniqueId == reorderReportMessage.PlaceAfterId)
								{
									draggedReport.Order = order;
									order++;
								}

								report.Order = order;
								order++;
							}
						}

                        // The list is re-sorted by the new Order values so list position and Order
                        // stay the same. ReportOrderChanged is then stamped so views that watch it
                        // can tell the order changed.
                        state.SelectedWorkspace.Graphs = state.SelectedWorkspace.Graphs.OrderBy(x => x.Order).ToList();
                        state.SelectedWorkspace.ReportOrderChanged = DateTime.Now;

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

				case (nameof(ReorderLayerMessage)):
					if (state.Selected)
					{
						if (state.SelectedWorkspace == null)
						{
							return state;
						}

						var reorderLayerMessage = message.To<ReorderLayerMessage>();

						// Gives the dragged layer a sort key half a step past the target layer's
						// Order, so it sorts just after it. With target Order 3, the key is 3.5,
						// which falls between 3 and 4. If the target has no workspace layer, the
						// key becomes 0 and the dragged layer goes first.
						var list = state.SelectedWorkspace.Layers.OrderBy(x => x.UniqueId == reorderLayerMessage.PlaceAbove.Product.UniqueId ? (reorderLayerMessage.PlaceBelow.WorkspaceLayer?.Order + .5).GetValueOrDefault() : x.Order).ToList();

						// Renumbers every layer from 1 in sorted order, which clears the half step
						// and leaves the orders gap-free (1, 2, 3, ...).
						int newStart = 1;
						// Worked example: layers with Order 1, 2, 3 and 4, with the first dragged
						// to target 3. The keys are 3.5, 2, 3 and 4, which sort to 2, 3, 3.5, 4
						// and renumber as 1, 2, 3, 4, so the dragged layer now comes third.
						foreach (var layer in list)
						{
							layer.Order = newStart;
							newStart++;
						}

						state.WorkspacesChanged = DateTime.Now;
					}
					return state;

                case (nameof(CreateExternalReportCollectionSucceeded)):
                case (nameof(ShareExternalReportCollectionSucceeded)):
                    // A cast, not To<>: the message object has to implement
                    // IExternalReportCollectionSucceeded. The new or shared collection replaces
                    // both its own id and OriginalId, and imported reports filed under OriginalId
                    // move to the new id.
                    var shareExternalSucceeded = (IExternalReportCollectionSucceeded)message;

                    var updatedCollection = new List<ExternalReportCollection> { };

                    // Collections with a null _id are dropped as well. The successful collection
                    // is always appended last.
                    updatedCollection.AddRange(state.ExternalReportCollections.Where(x => 
                        x._id != null &&
                        x._id != shareExternalSucceeded.ExternalReportCollection._id &&
                        x._id != shareExternalSucceeded.OriginalId));
                    updatedCollection.Add(shareExternalSucceeded.ExternalReportCollection);
                  
                    // The dictionary is rebuilt, not edited, so the entry under OriginalId moves
                    // to the new id. For example, "tmp" holding reports R becomes the new id
                    // holding R, and every other key is copied as it stands.
                    var importDictionary = new Dictionary<string, List<ImportedReport>> { };
                    foreach (var importGroupKey in state.ImportedReportsByGroup)
                    {
                        if (importGroupKey.Key == shareExternalSucceeded.OriginalId)
                        {
                            importDictionary.Add(shareExternalSucceeded.ExternalReportCollection._id, importGroupKey.Value);
                        } else
                        {
                            importDictionary.Add(importGroupKey.Key, importGroupKey.Value);
                        }
                    }

                    state.ExternalReportCollections = updatedCollection;
                    state.ImportedReportsByGroup = importDictionary;
                    state.ExternalReportShareStatus.ErrorMessage = null;
                    state.ExternalReportShareStatus.IsBusy = false;
                    state.ExternalReportShareStatus.ChangedDate = DateTime.Now;

                    return state;

                case "ShareExternalReportCollectionsStarted":
                    // Matched by this fixed string. Clears the error, raises the busy flag and
                    // stamps ChangedDate for views.
                    state.ExternalReportShareStatus.ErrorMessage = null;
                    state.ExternalReportShareStatus.IsBusy = true;
                    state.ExternalReportShareStatus.ChangedDate = DateTime.Now;
                    
                    return state;

                case (nameof(ShareExternalReportCollectionFailed)):
                    var shareExternalReportCollectionFailed = message.To<ShareExternalReportCollectionFailed>();

                    // Keeps the collections unchanged; only the share status records the error.
                    state.ExternalReportShareStatus.ErrorMessage = shareExternalReportCollectionFailed.Exception.NiceMessage();
                    state.ExternalReportShareStatus.IsBusy = false;
                    state.ExternalReportShareStatus.ChangedDate = DateTime.Now;

                    return state;

                case (nameof(FetchProjectExternalReportCollectionsSuccess)):
                    var fetchExternalReportCollectionsSuccess = message.To<FetchProjectExternalReportCollectionsSuccess>();

                    // A fetch keeps only local private collections that have a name, and the
                    // server list takes the place of the rest.
                    var privateCollections = state.ExternalReportCollections.Where(x => x.IsPrivate && x.DisplayName != null).ToList();
                    privateCollections.AddRange(fetchExternalReportCollectionsSuccess.ExternalReportCollections);

                    state.ExternalReportCollections = privateCollections;
                    state.ExternalReportShareStatus.ErrorMessage = null;
                    state.ExternalReportShareStatus.IsBusy = false;
                    state.ExternalReportShareStatus.ChangedDate = DateTime.Now;

                    return state;

                case (nameof(AdditionalExternalReportUploadedToCollection)):
                    var additionalReportUploadedMessage = message.To<AdditionalExternalReportUploadedToCollection>();

                    // The indexer adds or overwrites the borehole's status, so an upload also
                    // marks a borehole that had no status before.
                    var boreholeCollection = state.ExternalReportCollections.FirstOrDefault(x => x._id == additionalReportUploadedMessage.ExternalReportCollection._id);

                    if (boreholeCollection == null)
                    {
                        return state;
                    }

                    boreholeCollection.BoreholeStatus[additionalReportUploadedMessage.BoreholeId] = "Processing";
                    state.ExternalReportShareStatus.ChangedDate = DateTime.Now;

                    return state;

                case (nameof(ExternalReportCollectionRenamedMessage)):
                    var externalReportRenamedMessage = message.To<ExternalReportCollectionRenamedMessage>();

                    if (state.ImportedReportsByGroup.ContainsKey(externalReportRenamedMessage.ExternalReportCollection._id))
                    {
                        // Each imported report in the renamed collection takes the new
                        // DisplayName. A loaded borehole holding a report with the same Id gets
                        // the name and description copied over, and its Reports.ChangedDate is
                        // stamped.
                        foreach (var report in state.ImportedReportsByGroup[externalReportRenamedMessage.ExternalReportCollection._id])
                        {
                            report.Name = externalReportRenamedMessage.ExternalReportCollection.DisplayName;

                            if (state.Boreholes.ContainsKey(report.BoreholeId))
                            {
                                var boreholeWithImportedReports = state.Boreholes[report.BoreholeId];
                                // A borehole that has not fetched this imported report yet is
                                // left as it is.
                                var matchingReport = boreholeWithImportedReports.Reports.ImportedReports.FirstOrDefault(x => x.Id == report.Id);

                                if (matchingReport != null)
                                {
                                    matchingReport.Name = report.Name;
                                    matchingReport.Description = report.Description;
                                    boreholeWithImportedReports.Reports.ChangedDate = DateTime.Now;
                                }
                            }
                        }
                    }

                    var theCollection = state.ExternalReportCollections.FirstOrDefault(x => x._id == externalReportRenamedMessage.ExternalReportCollection._id);

                    if (theCollection != null)
                    {
                        theCollection.DisplayName = externalReportRenamedMessage.ExternalReportCollection.DisplayName;
                        state.ExternalReportShareStatus.ChangedDate = DateTime.Now;
                    }

                    return state;


                case (nameof(AddReportsToExternalReportCollection)):
                    var addToGroupMessage = message.To<AddReportsToExternalReportCollection>();

                    // Looked up by id. When it is missing, the message's own collection is used,
                    // and it is added to the list only if it has a DisplayName.
                    var coll = state.ExternalReportCollections.FirstOrDefault(x => x._id == addToGroupMessage.ExternalReportCollection._id);

                    if (coll == null)
                    {
                        coll = addToGroupMessage.ExternalReportCollection;

                        if (coll != null && coll.DisplayName != null)
                        {
                            state.ExternalReportCollections.Add(coll);

                        }
                    }
                   
                    // Status is copied into a new dictionary and then assigned back. Each added
                    // report marks its borehole as Private and overwrites the old value. For
                    // example, {b1: Processing} plus reports for b1 and b2 gives {b1: Private, b2:
                    // Private}.
                    var theBoreholeStatus = new Dictionary<string, string> { };

                    // If the collection was not found and the message carries none, coll is null
                    // here and this throws. A collection with no DisplayName is used but not added
                    // to the list.
                    if (coll.BoreholeStatus.Any())
                    {
                        foreach (var borehole in coll.BoreholeStatus)
                        {
                            theBoreholeStatus.Add(borehole.Key, borehole.Value);
                        }
                    }

                    foreach (var r in addToGroupMessage.ImportedReports)
                    {
                        theBoreholeStatus[r.BoreholeId] = "Private";
                    }

                    coll.BoreholeStatus = theBoreholeStatus;

                    // New reports are appended after the ones already in the group, with no
                    // de-duplication. The indexer below adds the key or replaces it.
                    var reportsInGroup = new List<ImportedReport> { };

                    if (state.ImportedReportsByGroup.ContainsKey(addToGroupMessage.ExternalReportCollection._id))
                    {
                        reportsInGroup.AddRange(state.ImportedReportsByGroup[addToGroupMessage.ExternalReportCollection._id]);
                    }

                    reportsInGroup.AddRange(addToGroupMessage.ImportedReports);

                    state.ImportedReportsByGroup[addToGroupMessage.ExternalReportCollection._id] = reportsInGroup;

                    state.ExternalReportShareStatus.ErrorMessage = null;
                    state.ExternalReportShareStatus.IsBusy = false;
                    state.ExternalReportShareStatus.ChangedDate = DateTime.Now;

                    return state;

                case (nameof(DeleteExternalReportCollection)):
                    var deleteReportGroupMessage = message.To<DeleteExternalReportCollection>();

                    if (state.ImportedReportsByGroup.ContainsKey(deleteReportGroupMessage.ExternalReportCollection._id))
                    {
                        state.ImportedReportsByGroup.Remove(deleteReportGroupMessage.ExternalReportCollection._id);
                    }

                    // Along with the deleted collection, any collection with a null DisplayName is
                    // also dropped from the list.
                    var updatedExternalReportCollections = state.ExternalReportCollections.Where(x => x.DisplayName != null && x._id != deleteReportGroupMessage.ExternalReportCollection._id).ToList();
                    state.ExternalReportCollections = updatedExternalReportCollections;
                    state.ExternalReportShareStatus.ChangedDate = DateTime.Now;

                    return state;

                case (nameof(SingleExternalReportDeletedMessage)):
                    var singleExternalReportDeletedMessage = message.To<SingleExternalReportDeletedMessage>();

                    var externalReportCollection = state.ExternalReportCollections.FirstOrDefault(x => x._id == singleExternalReportDeletedMessage.ExternalReportCollection._id);

                    if (externalReportCollection == null)
                    {
                        return state;
                    }

                    // Only the borehole's status entry is removed. The collection stays in the
                    // list even when it ends up with no statuses.
                    if (externalReportCollection.BoreholeStatus.ContainsKey(singleExternalReportDeletedMessage.BoreholeId))
                    {
                        externalReportCollection.BoreholeStatus.Remove(singleExternalReportDeletedMessage.BoreholeId);
                        state.ExternalReportShareStatus.ChangedDate = DateTime.Now;
                    }

                    return state;

                case (nameof(ImportedReportSharedMessage)):
                    var importedReportSharedMessage = message.To<ImportedReportSharedMessage>();

                    // ChangedDate is stamped even when the collection is not found. A found one
                    // marks the borehole as Processing.
                    state.ExternalReportShareStatus.ChangedDate = DateTime.Now;

                    var groupCollection = state.ExternalReportCollections.FirstOrDefault(x => x._id == importedReportSharedMessage.ExternalReportCollection._id);

                    if (groupCollection != null)
                    {
                        groupCollection.BoreholeStatus[importedReportSharedMessage.BoreholeId] = "Processing";
                    }

                    return state;

                case nameof(ImportedReportDeleted):
                    var deleteImportedReportMessage = message.To<ImportedReportDeleted>();

                    // ToList takes a snapshot, so entries can be reassigned inside the loop.
                    foreach (var keyValue in state.ImportedReportsByGroup.ToList())
                    {
                        // The report is removed from every group holding it. Private collections
                        // also lose that borehole's status, and the message then goes on to the
                        // sub-states and boreholes.
                        if (keyValue.Value.FirstOrDefault(x => x.Id == deleteImportedReportMessage.ImportedReport.Id) != null)
                        {
                            var importedReports = new List<ImportedReport> { };

                            foreach (var importedReport in keyValue.Value)
                            {
                                if (importedReport.Id != deleteImportedReportMessage.ImportedReport.Id)
                                {
                                    importedReports.Add(importedReport);
                                }
                            }

                            state.ImportedReportsByGroup[keyValue.Key] = importedReports;

                            var matchingGroup = state.ExternalReportCollections.FirstOrDefault(x => x._id == keyValue.Key);
                            if (matchingGroup != null && matchingGroup.IsPrivate && matchingGroup.BoreholeStatus.ContainsKey(deleteImportedReportMessage.BoreholeId))
                            {
                                matchingGroup.BoreholeStatus.Remove(deleteImportedReportMessage.BoreholeId);
                                state.ExternalReportShareStatus.ChangedDate = DateTime.Now;
                            }
                        }
                    }

                    return ReduceSubStates(state, message);

                case nameof(UpdatePixelSizeStarted):
                    // Clears the previous error so the dialog doesn't show a stale message while
                    // the new request runs.
                    state.IsUpdatingPixelSize = true;
                    state.PixelUpdateError = null;
                    state.LastUpdated = DateTime.Now;
                    return state;

                case nameof(UpdatePixelSizeSuccess):
                    var updatePixelSizeSuccessMessage = message.To<UpdatePixelSizeSuccess>();
                    state.IsUpdatingPixelSize = false;
                    state.PixelUpdateError = null;

                    // The size from the message becomes the project's pixel size and the error is
                    // cleared, unlike the failure case.
                    state.PixelSize = updatePixelSizeSuccessMessage.PixelSize;

                    state.LastUpdated = DateTime.Now;
                    return state;

                case nameof(FetchProjectFileTypeAliasesStarted):
					state.IsFileTypeAliasesFetching = true;
                    state.ErrorMessage = null;

					return state;

                case nameof(FetchProjectFileTypeAliasesSuccess):
					var fetchProjectFileTypeAliasesSuccess = message.To<FetchProjectFileTypeAliasesSuccess>();
					state.IsFileTypeAliasesFetching = false;
					state.ErrorMessage = null;
					// Replaces the aliases as a whole. This is the only place the private setter
					// is used.
					state.FileTypeAliases = fetchProjectFileTypeAliasesSuccess.FileTypeAliases;

					state.LastUpdated = DateTime.Now;
					return state;

                case nameof(FetchProjectFileTypeAliasesFailed):
					var fetchProjectFileTypeAliasesFailed = message.To<FetchProjectFileTypeAliasesFailed>();

					state.IsFileTypeAliasesFetching = false;
                    state.ErrorMessage = fetchProjectFileTypeAliasesFailed.Exception.NiceMessage();

					return state;

                case nameof(FetchProjectPermissionsStarted):
					state.IsFetchingPermissions = true;

					return state;

                case nameof(FetchProjectPermissionsSuccess):
					state.IsFetchingPermissions = false;

					var fetchProjectPermissionsSuccess = message.To<FetchProjectPermissionsSuccess>();
					// The flag is lowered in every case, but the set is stored only when its own
					// ProjectId matches.
					if (fetchProjectPermissionsSuccess.PermissionSet.ProjectId == state._id)
					{
						state.PermissionSet = fetchProjectPermissionsSuccess.PermissionSet;
					}
			        return state;

                case nameof(FetchProjectPermissionsFailed):
					// A failure only lowers the flag and keeps any earlier permission set.
					state.IsFetchingPermissions = false;

					return state;

                case nameof(FetchProjectImageProductsFailed):
					state.ProjectImageProductState.IsFetching = false;
					// The error is stored as the exception's NiceMessage, and LastUpdated is left
					// from the last success.
					state.ProjectImageProductState.ErrorMessage = message.To<FetchProjectImageProductsFailed>().Exception.NiceMessage();

					return state;

				case nameof(FetchProjectPixelSizeSuccess):
					var fetchProjectPixelSizeSuccessMessage = message.To<FetchProjectPixelSizeSuccess>();

					// The fetched size replaces any local value, including one kept after a failed
					// update reported HttpNotFound.
					state.PixelSize = fetchProjectPixelSizeSuccessMessage.Size;
					state.LastUpdated = DateTime.Now;

					return state;

                case nameof(FetchProjectCaptureDetailsStarted):
					state.CaptureState.Start();

					return state;

                case nameof(FetchProjectCaptureDetailsSuccess):
					var fetchProjectCaptureDetailsSuccess = message.To<FetchProjectCaptureDetailsSuccess>();
					// Details are copied onto each loaded borehole. A response entry for a
					// borehole that is not loaded is skipped.
					foreach (var capture in fetchProjectCaptureDetailsSuccess.CaptureResponse.Boreholes)
					{
						if (state.Boreholes.ContainsKey(capture.BoreholeId))
						{
							state.Boreholes[capture.BoreholeId].CaptureDetails = capture;
						}
					}
					state.CaptureState.Success(fetchProjectCaptureDetailsSuccess.CaptureResponse);

					return state;

                case nameof(FetchProjectCaptureDetailsCompleted):
					state.CaptureState.Stop();

					return state;
				
                case nameof(FetchProjectMineralMapAvailabilityStarted):
					state.MineralMapState.Start();

					return state;

                case nameof(FetchProjectMineralMapAvailabilitySuccess):
					var fetchProjectMineralMapAvailabilitySuccess = message.To<FetchProjectMineralMapAvailabilitySuccess>();
					// GroupBy is lazy, so each FirstOrDefault below groups the list again. The
					// report availability case builds a dictionary once instead.
					var productsByBorehole = fetchProjectMineralMapAvailabilitySuccess.MineralMapAvailability.GroupBy(x => x.BoreholeId);

					// Every loaded borehole is reset: one with no entries in the response gets an
					// empty list, not stale data.
					foreach (var borehole in state.Boreholes)
					{
						var matchingBorehole = productsByBorehole.FirstOrDefault(g => g.Key == borehole.Key);
						
						if (matchingBorehole != null)
						{
							borehole.Value.MineralMapAvailability = matchingBorehole.ToList();
						}
						else
						{
							borehole.Value.MineralMapAvailability = new List<ProjectImageProductSectionAvailabilityDto>();
						}
					}

					// The whole project-wide list is also kept in MineralMapState, next to each
					// borehole's own slice.
					state.MineralMapState.Success(fetchProjectMineralMapAvailabilitySuccess.MineralMapAvailability);
					return state;

                case nameof(FetchProjectMineralMapAvailabilityFailed):
					var fetchProjectMineralMapAvailabilityFailed = message.To<FetchProjectMineralMapAvailabilityFailed>();
					state.MineralMapState.Failure(fetchProjectMineralMapAvailabilityFailed.Exception);

					return state;

                case nameof(FetchProjectMineralMapAvailabilityCompleted):
					state.MineralMapState.Stop();

					return state;

				case nameof(FetchProjectReportAvailabilityStarted):
					// The To<> result is not used; only Start is called.
					message.To<FetchProjectReportAvailabilityStarted>();
					state.ReportAvailabilityState.Start();

					return state;

                case nameof(FetchProjectReportAvailabilitySuccess):
                    var fetchReportAvailabilitySuccess = message.To<FetchProjectReportAvailabilitySuccess>();

                    // Grouped once into a dictionary, so each borehole is found with one
                    // TryGetValue. Boreholes with no entries get an empty list.
                    var reportAvailabilityByBorehole = fetchReportAvailabilitySuccess.ReportAvailability.GroupBy(x => x.BoreholeId)
                        .ToDictionary(g => g.Key, g => g.ToList());

                    foreach (var borehole in state.Boreholes)
                    {
                        if (reportAvailabilityByBorehole.TryGetValue(borehole.Key, out var products))
                        {
                            borehole.Value.ReportAvailability = products;
                        }
                        else
                        {
                            borehole.Value.ReportAvailability = new List<ReportAvailabilityModel>();
                        }
                    }

                    state.ReportAvailabilityState.Success(fetchReportAvailabilitySuccess.ReportAvailability);

                    return state;

                case nameof(FetchProjectReportAvailabilityFailed):
					var fetchProjectReportAvailabilityFailed = message.To<FetchProjectReportAvailabilityFailed>();
					state.ReportAvailabilityState.Failure(fetchProjectReportAvailabilityFailed.Exception);

					return state;

                case nameof(FetchProjectReportAvailabilityCompleted):
					// As with the started case, the converted message is discarded and only Stop
					// is called.
					message.To<FetchProjectReportAvailabilityCompleted>();
					state.ReportAvailabilityState.Stop();

					return state;
				
                case nameof(FetchProjectSpectralClassificationProductStatusSuccess):
					{
						var fetchProjectSpectralClassificationProductStatusSuccess = message.To<FetchProjectSpectralClassificationProductStatusSuccess>();

						// Products are grouped per borehole into each loaded borehole's
						// ProductState. The project-level reducer then gets the typed message;
						// this case does not go through ReduceSubStates.
						foreach (var boreholeAndProduct in fetchProjectSpectralClassificationProductStatusSuccess.ProductStatus.Products.GroupBy(x => x.BoreholeId))
						{
							if (state.Boreholes.ContainsKey(boreholeAndProduct.Key))
							{
								state.Boreholes[boreholeAndProduct.Key].SpectralClassification.ProductState.Success(boreholeAndProduct.ToList());
							}
						}

						state.SpectralClassification = ProjectSpectralClassificationState.Reduce(state.SpectralClassification, fetchProjectSpectralClassificationProductStatusSuccess);

						return state;
					}

                case nameof(ExportBoreholeDataToCsvStarted):
					state.ExportBoreholeDetailsAsCsvStatus.Start();

					return state;

                case nameof(ExportBoreholeDataToCsvSuccess):
					// Success has no result to keep, so a new object is passed only to mark
					// completion.
					state.ExportBoreholeDetailsAsCsvStatus.Success(new object());

					return state;

                case nameof(ExportBoreholeDataToCsvFailed):
					var exportBoreholeDataToCsvFailed = message.To<ExportBoreholeDataToCsvFailed>();
					state.ExportBoreholeDetailsAsCsvStatus.Failure(exportBoreholeDataToCsvFailed.Exception);

					return state;

				default:
					// Any message type not listed above goes on to the sub-states and boreholes.
					return ReduceSubStates(state, message);
			}
		}

		/// <summary>
		/// Sends the message on to the sub-states and then to each borehole. Boreholes are reduced
		/// last and only when the dictionary exists.
		/// </summary>
		private static ProjectState ReduceSubStates(ProjectState state, Message message)
		{
            // Sub-states are reduced in a fixed order: spectral classification, then project info,
            // then report intervals, with boreholes last.
            state.SpectralClassification = ProjectSpectralClassificationState.Reduce(state.SpectralClassification, message);

			state.ProjectInfo = ProjectInfoState.Reduce(state.ProjectInfo, message);
            state.ReportIntervalState = ProjectReportIntervalState.Reduce(state.ReportIntervalState, message);

            if (state.Boreholes == null)
			{
				return state;
			}

			state.Boreholes = ReduceBoreholes(state.Boreholes, message);

			return state;
		}

		/// <summary>
		/// Returns null for a null dictionary. Otherwise each borehole's state is reduced and
		/// stored under its old key in a new dictionary.
		/// </summary>
		private static Dictionary<string, BoreholeState> ReduceBoreholes(Dictionary<string, BoreholeState> boreholes, Message message)
		{
			if (boreholes == null)
			{
				return null;
			}

			// Builds a new dictionary each time so its reference changes. The keys stay as they
			// were.
			var reducedBoreholes = new Dictionary<string, BoreholeState>();

			foreach (var borehole in boreholes)
			{
				// Every loaded borehole receives the message. The project-level check only ensured
				// that the target of a borehole-specific message is loaded.
				var reducedBoreholeState = BoreholeState.Reduce(borehole.Value, message);
				reducedBoreholes.Add(borehole.Key, reducedBoreholeState);
			}
			return reducedBoreholes;
		}
	}
}
