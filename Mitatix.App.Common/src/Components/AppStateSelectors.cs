/*
 * Extension methods that read projects, boreholes, boxes, mineral titles, box display state and
 * annotation status out of AppState. They return null instead of throwing when an id or an entry
 * is missing. Lookups given the full path of project, borehole and box ids are plain dictionary
 * hits; overloads given only a borehole or box id scan every project and borehole. Box lookups by
 * id alone use a static cache, BoxLinks, that maps a box id to its project and borehole ids. The
 * slow scans fill it and GetBoxState reads it, and one static lock serializes every box lookup.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;

namespace Mitatix.App.Common.Components
{
	public static class AppStateSelectors
	{
		/// <summary>
		/// Null or empty id, or an id with no project, gives null.
		/// </summary>
		public static ProjectState GetProject(this AppState state, string projectId)
		{
			if (string.IsNullOrEmpty(projectId))
				return null;
			if (!state.Projects.ProjectsById.ContainsKey(projectId))
				return null;
			return state.Projects.ProjectsById[projectId];
		}
		#region Borehole State

		[Obsolete("Use GetBorehole(this AppState state, string projectId, string boreholeId) instead. This method involves nested for loops which are very slow.")]
		public static BoreholeState GetBorehole(this AppState state, string boreholeId)
		{
			// Forwards to the borehole-only GetBoreholeState, which scans every project.
			return state.GetBoreholeState(boreholeId);
		}
		public static BoreholeState GetBorehole(this AppState state, string projectId, string boreholeId)
		{
			if (projectId == null || boreholeId == null)
				return null;
			if (
				state.Projects.ProjectsById.TryGetValue(projectId, out var projectState) &&
				projectState.Boreholes.TryGetValue(boreholeId, out var boreholeState)
			)
				return boreholeState;
			return null;
		}

		[Obsolete("Use GetBorehole(this AppState state, string projectId, string boreholeId) instead. This method involves nested for loops which are very slow.")]
		public static BoreholeState GetBoreholeState(this AppState state, string boreholeId)
		{
			return state.GetProjectIdAndBoreholeState(boreholeId)?.Item2;
		}
		/// <summary>
		/// Same lookup as GetBorehole with both ids: null if either id is null or either level is
		/// missing.
		/// </summary>
		public static BoreholeState GetBoreholeState(this AppState state, string projectId, string boreholeId)
		{
			if (projectId == null || boreholeId == null)
				return null;
			if (
				state.Projects.ProjectsById.TryGetValue(projectId, out var projectState) &&
				projectState.Boreholes.TryGetValue(boreholeId, out var boreholeState)
			)
				return boreholeState;
			return null;
		}
		
		/// <summary>
		/// Returns the first project, in dictionary enumeration order, whose Boreholes contains the
		/// id. Item1 is that project's _id and Item2 is the borehole. Projects with null Boreholes
		/// are skipped by the ?? false. Any exception during the scan is swallowed, so the caller
		/// gets null, the same as not found.
		/// </summary>
		public static Tuple<string, BoreholeState> GetProjectIdAndBoreholeState(this AppState state, string boreholeId)
		{
			if (boreholeId == null)
				return null;
			try
			{
				foreach (var project in state.Projects.ProjectsById.Values)
				{
					if (project.Boreholes?.ContainsKey(boreholeId) ?? false)
						return new Tuple<string, BoreholeState>(project._id, project.Boreholes[boreholeId]);
				}
			}
			catch
			{
				// Do Nothing.
			}
			return null;
		}

		/// <summary>
		/// The selected depth when it was selected on this borehole; null otherwise.
		/// </summary>
		public static (string Object, double Depth)? GetSelectedDepthForBorehole(this AppState state, string boreholeId)
		{
			// The tuple's Object holds the borehole id. With ("B1", 12.5) selected, asking for
			// "B1" returns it and asking for "B2" returns null.
			var selectedDepth = state.NavigationState.SelectedDepth;
			return selectedDepth?.Object == boreholeId ? selectedDepth : null;
		}
		#endregion

		#region Box State
		/// <summary>
		/// Guards BoxLinks and every box lookup below.
		/// </summary>
		private static readonly object _getBoxStateLock = new object();
		/// <summary>
		/// Box id to (project id, borehole id). It is static, so entries outlive any one AppState
		/// and are re-checked on use.
		/// </summary>
		private static readonly Dictionary<string, Tuple<string, string>> BoxLinks = new Dictionary<string, Tuple<string, string>>();

		#region obsolete

		[Obsolete(
            "Use GetBoxState(this AppState state, string projectId, string boreholeId, string boxId) instead. This method involves nested for loops which are very slow.")]
        public static BoxState GetBox(this AppState state, string boxId)
        {
            return state.GetBoxState(boxId);
        }

        [Obsolete(
            "Use GetBoxState(this AppState state, string projectId, string boreholeId, string boxId) instead. This method involves nested for loops which are very slow.")]
        public static BoxState GetBoxState(this AppState state, string boxId)
		{
			if (boxId == null)
				return null;

			lock (_getBoxStateLock)
			{
				// Fast path: each hop of the cached link is checked again. If the project,
				// borehole or box has since gone, the result is null, without falling back to the
				// scan.
				if (BoxLinks.TryGetValue(boxId, out var link))
				{
					if (BoxLinks == null || state.Projects.ProjectsById.Count == 0)
						return null;
					if (!state.Projects.ProjectsById.TryGetValue(link.Item1, out var projectState))
						return null; // If the project can't be found return null.
					if (projectState == null || projectState.Boreholes.Count == 0)
						return null;
					if (!projectState.Boreholes.TryGetValue(link.Item2, out var boreholeState))
						return null;
					var boxesById = boreholeState.Boxes;
					if (boxesById == null)
						return null;
					if (!boxesById.TryGetValue(boxId, out var boxState))
						return null;
					return boxState;
				}
				// If the box link is unknown then we need to do it the slow way.
				foreach (var projectState in state.Projects.ProjectsById.Values)
				{
					if (projectState.Boreholes != null)
					{
						foreach (var boreholeState in projectState.Boreholes.Values)
						{
							if (boreholeState.Boxes != null)
								if (boreholeState.Boxes.TryGetValue(boxId, out var boxState))
								{
									BoxLinks[boxId] = new Tuple<string, string>(projectState._id, boreholeState._id);
									boxState.IsTLBR = false;
									return boxState;
								}
						}
					}
				}
			}
			return null;
		}
        #endregion obsolete

        /// <summary>
        /// Direct dictionary path under the shared lock; any missing level gives null.
        /// </summary>
        public static BoxState GetBoxState(this AppState state, string projectId, string boreholeId, string boxId)
		{
			if (projectId == null || boreholeId == null || boxId == null)
				return null;
			lock (_getBoxStateLock)
			{
				if (!state.Projects.ProjectsById.TryGetValue(projectId, out var projectState))
					return null;
				if (!projectState.Boreholes.TryGetValue(boreholeId, out var boreholeState))
					return null;
				if (!boreholeState.Boxes.TryGetValue(boxId, out var boxState))
					return null;
				return boxState;
			}
		}
		
		/// <summary>
		/// Same lookup as the full-path GetBoxState.
		/// </summary>
		public static BoxState GetBox(this AppState state, string projectId, string boreholeId, string boxId)
		{
			if (projectId == null || boreholeId == null || boxId == null)
				return null;
			lock (_getBoxStateLock)
			{
				if (!state.Projects.ProjectsById.TryGetValue(projectId, out var projectState))
					return null;
				if (!projectState.Boreholes.TryGetValue(boreholeId, out var boreholeState))
					return null;
				if (!boreholeState.Boxes.TryGetValue(boxId, out var boxState))
					return null;
				return boxState;
			}
		}

		/// <summary>
		/// Always scans and does not read BoxLinks, but records the link and clears IsTLBR like the
		/// slow path of GetBoxState. It returns the box together with its borehole and project, or
		/// null if no borehole has the box.
		/// </summary>
		public static Adressable GetAdressable(this AppState state, string boxId)
		{
			if (boxId == null)
				return null;
			lock (_getBoxStateLock)
			{
				foreach (var projectState in state.Projects.ProjectsById.Values)
				{
					foreach (var boreholeState in projectState.Boreholes.Values)
					{
						if (projectState.Boreholes != null)
							if (boreholeState.Boxes?.ContainsKey(boxId)??false)
							{
								BoxLinks[boxId] = new Tuple<string, string>(projectState._id, boreholeState._id);
								var boxState = boreholeState.Boxes[boxId];
								boxState.IsTLBR = false;
								return new Adressable()
								{
									Box = boxState,
									Borehole = boreholeState,
									Project = projectState
								};
							}
					}
				}
			}
			return null;
		}
		#endregion

		/// <summary>
		/// Minerals are searched before mineral groups, so a short code used by both gives the
		/// mineral's title. string.Equals here is an ordinal, case-sensitive match; a null state or
		/// no match gives null.
		/// </summary>
		public static string GetMineralForShortCode(this AppState state, string shortCode)
		{
			if (state?.MineralState?.Minerals != null)
				foreach (var mineral in state.MineralState.Minerals)
					if (mineral.ShortCode.Equals(shortCode))
						return mineral.Title;

			if (state?.MineralState?.MineralGroups != null)
				foreach (var mineralGroup in state.MineralState.MineralGroups)
					if (mineralGroup.ShortCode.Equals(shortCode))
						return mineralGroup.Title;

			return null;
		}
		
		/// <summary>
		/// Null when no display state is stored for the box.
		/// </summary>
		public static BoxDisplayState GetBoxDisplayState(this AppState state, string boxId)
		{
			if (state.ExploreState.BoxDisplayStates.ContainsKey(boxId))
				return state.ExploreState.BoxDisplayStates[boxId];

			return null;
		}

		/// <summary>
		/// True only when a project is selected, annotation is on, and the selected workspace's
		/// boundary layer provider id equals the _id of the item being annotated.
		/// </summary>
		public static bool IsAnnotatingOnCore(this AppState state)
		{
			if (state.NavigationState.ProjectId == null)
				return false;
			if (!state.AnnotationState.IsAnnotating)
				return false;

			var project = state.GetProject(state.NavigationState.ProjectId);
			return project?.SelectedWorkspace?.BoundaryLayerConfig?.ProviderId == state.AnnotationState.CurrentlyAnnotating?._id;
		}
	}

	/// <summary>
	/// Result of GetAdressable: a box together with the borehole and project that hold it.
	/// </summary>
	public class Adressable
	{
		public BoxState Box { get; set; }
		public BoreholeState Borehole { get; set; }
		public ProjectState Project { get; set; }
	}
}
