using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder
{
    /// <summary>
    /// Project list state for the network lifecycle. ProjectsById starts empty rather than null, so
    /// lookups need no null check.
    /// </summary>
    public class ProjectsState : INetworkState
    {
        public string ErrorMessage { get; set; }
        public bool IsFetching { get; set; }
        public DateTime? LastUpdated { get; set; }
        public Dictionary<string, ProjectState> ProjectsById { get; set; } = new Dictionary<string, ProjectState>();
    }
}
