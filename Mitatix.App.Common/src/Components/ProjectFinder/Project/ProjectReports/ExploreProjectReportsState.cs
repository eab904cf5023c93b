using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectReports
{
    /// <summary>
    /// Represents the current state relating to how the user is exploring the project reports.
    /// </summary>
    public class ExploreProjectReportsState
    {        
        /// <summary>
        /// Exploring state and the borehole selection are kept out of JSON; only the project
        /// workspace and project selection are serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsExploring { get; set; }

        public WorkspaceDTO ProjectWorkspace { get; set; }

        [JsonIgnore]
        public WorkspaceDTO BoreholeWorkspaceHolder { get; internal set; }

        [JsonIgnore]
        public List<string> SelectedBoreholes { get; set; } = new List<string>();

        public List<string> ProjectSelectedBoreholes { get; set; }
    }
}
