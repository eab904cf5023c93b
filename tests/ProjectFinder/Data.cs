/*
 * Supplies test data in two forms: JSON strings shaped like the micro-services' responses, for
 * routing on the Loopback service, and DTOs for seeding state. Project parses the same JSON a
 * service would send, while Borehole fills its DTO directly. State reduces both through the
 * program's own fetch messages, giving an AppState as if those fetches had run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Newtonsoft.Json;
using ProjectDto = IXTADOR.Shared.Services.ClientResources.DataTransferObjects.Project;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>Projects and boreholes as the micro-services send them, and states built from them.</summary>
    internal static class Data
    {
        /// <summary>
        /// The pixelSize of 1.6 here is the value the Edit project test waits for when its dialog
        /// loads P1.
        /// </summary>
        public static string ProjectJson(string id, string name, string country = "Australia", string client = "C1") =>
            $"{{\"_id\":\"{id}\",\"projectName\":\"{name}\",\"clientId\":\"{client}\",\"continentCodeName\":\"Oceania\"," +
            $"\"countryName\":\"{country}\",\"regionName\":\"Pilbara\",\"creationDate\":1704067200,\"pixelSize\":1.6}}";

        /// <summary>
        /// Depth is written with the invariant culture, so the JSON keeps a '.' decimal separator
        /// whatever the machine's culture. A null alias becomes JSON null, and any other alias is
        /// quoted.
        /// </summary>
        public static string BoreholeJson(string id, string project, string name, string alias = null, double depth = 4.5, bool hasProducts = true) =>
            $"{{\"_id\":\"{id}\",\"projectId\":\"{project}\",\"boreholeName\":\"{name}\",\"boreholeAlias\":{(alias == null ? "null" : "\"" + alias + "\"")}," +
            $"\"boreholeDepth\":{depth.ToString(System.Globalization.CultureInfo.InvariantCulture)},\"capturedLength\":4.5,\"hasProducts\":{(hasProducts ? "true" : "false")}," +
            "\"inFeet\":false,\"infeet\":false,\"boxCount\":3,\"fromDepth\":0.0,\"toDepth\":4.5}";

        /// <summary>
        /// Joins already serialized items into a JSON array; no items gives [].
        /// </summary>
        public static string Array(params string[] items) => "[" + string.Join(",", items) + "]";

        public static T Parse<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        /// <summary>
        /// The DTO goes through the same Newtonsoft deserialization as a routed response, so its
        /// fields match what a service would deliver.
        /// </summary>
        public static ProjectDto Project(string id, string name, string country = "Australia") => Parse<ProjectDto>(ProjectJson(id, name, country));

        public static Borehole Borehole(string id, string project, string name, string alias = null, double depth = 4.5, bool hasProducts = true, bool inFeet = false, bool infeet = false) =>
            new Borehole
            {
                _id = id, ProjectId = project, BoreholeName = name, BoreholeAlias = alias, BoreholeDepth = depth, CapturedLength = 4.5,
                HasProducts = hasProducts, InFeet = inFeet, Infeet = infeet, BoxCount = 3, FromDepth = 0, ToDepth = 4.5
            };

        /// <summary>An AppState holding the given projects and their boreholes, reduced through the program's own messages.</summary>
        public static AppState State(params (ProjectDto project, Borehole[] boreholes)[] projects)
        {
            Program.Join();
            var state = new AppState();
            // All projects arrive in one message before any borehole messages are reduced.
            state = AppState.Reduce(state, new FetchProjectsSucceeded(projects.Select(p => p.project).ToList()));
            foreach (var (project, boreholes) in projects)
            {
                // Each start is paired with a success, so no project is left with a borehole fetch
                // outstanding. SearchTests reduces a lone start to leave a project pending.
                state = AppState.Reduce(state, new FetchBoreholesStarted(project._id));
                state = AppState.Reduce(state, new FetchBoreholesSuccess(project._id, boreholes, DateTime.Now));
            }
            return state;
        }
    }
}
