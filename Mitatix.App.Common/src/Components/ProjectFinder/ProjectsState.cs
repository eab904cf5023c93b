/*
 * Holds the project list fetched over the network, keyed by project id, together with its fetch
 * status, and reduces messages into it in place. The list-level cases run first, so each project's
 * reducer sees the rebuilt dictionary right after a successful fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder
{
    public class ProjectsState : INetworkState
    {
        public string ErrorMessage { get; set; }
        public bool IsFetching { get; set; }
        public DateTime? LastUpdated { get; set; }
        public Dictionary<string, ProjectState> ProjectsById { get; set; } = new Dictionary<string, ProjectState>();

        /// <summary>
        /// Excluded from JSON serialisation, so a deserialised state gets a fresh, empty instance
        /// from the initializer.
        /// </summary>
        [JsonIgnore]
        public CallbackReportsState CallbackReports { get; } = new CallbackReportsState();

        /// <summary>
        /// Tracks the project list fetch and builds one ProjectState per fetched project, keeping
        /// the state already held for a project that is fetched again. Every message then goes
        /// on to each project's own reducer. Mutates and returns the same instance.
        /// </summary>
        public static ProjectsState Reduce(ProjectsState state, Message message)
        {
            switch (message.MessageType)
            {
                case FetchProjectsStarted.Type:
                    state.IsFetching = true;
                    state.ErrorMessage = null;
                    break;

                case FetchProjectsFailed.Type:
                    state.IsFetching = false;
                    state.ErrorMessage = message.To<FetchProjectsFailed>().Exception.NiceMessage();
                    // A failure keeps the previously loaded projects and still records the time of
                    // the attempt.
                    state.LastUpdated = DateTime.Now;
                    break;

                case FetchProjectsSucceeded.Type:
                    // Building a new dictionary drops any project missing from this fetch; a
                    // project fetched again keeps its existing ProjectState, with PixelSize left
                    // as first set, and a later duplicate id replaces the earlier entry.
                    var projectsById = new Dictionary<string, ProjectState>();
                    foreach (var project in message.To<FetchProjectsSucceeded>().Projects)
                    {
                        if (!state.ProjectsById.TryGetValue(project._id, out var projectState))
                        {
                            projectState = new ProjectState { _id = project._id, PixelSize = project.PixelSize };
                        }

                        projectState.ClientId = project.ClientId;
                        projectState.Name = project.ProjectName;
                        projectState.ContinentName = project.ContinentCodeName;
                        projectState.CountryName = project.CountryName;
                        projectState.RegionName = project.RegionName;
                        projectState.CreationDate = project.CreationDate;
                        // A null tray type from the server keeps the value already held.
                        projectState.TrayType = project.TrayType?.Value ?? projectState.TrayType;
                        projectsById[project._id] = projectState;
                    }

                    state.ProjectsById = projectsById;
                    state.IsFetching = false;
                    state.ErrorMessage = null;
                    state.LastUpdated = DateTime.Now;
                    break;
            }

            // This runs for every message, matched or not; the keys are copied first so the loop
            // can assign into the dictionary it walks.
            foreach (var projectId in state.ProjectsById.Keys.ToList())
            {
                state.ProjectsById[projectId] = ProjectState.Reduce(state.ProjectsById[projectId], message);
            }

            return state;
        }
    }
}
