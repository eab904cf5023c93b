/*
 * Holds the borehole information for the current project and a reducer that updates it in place
 * from messages. Fetch started sets IsFetching and clears any error. Failed stores a readable
 * error message and a timestamp. Success stores the borehole information and a timestamp. A boxes
 * success only updates BoxDataChanged, and every other message returns the state unchanged.
 */
using System;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;
using System.Collections.Generic;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.General.Extensions;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    /// <summary>
    /// State relating to a particular project.
    /// </summary>
    public class ProjectInfoState : DataState
    {
        /// <summary>
        /// Because of JsonIgnore, this value is not written when the state is serialized with
        /// Newtonsoft.Json. After deserialization it is null until the next boxes success message.
        /// </summary>
        [JsonIgnore]
        public DateTime? BoxDataChanged { get; set; }

        /// <summary>
        /// Changes and returns the same instance rather than a copy, so anything holding a
        /// reference to the state sees the change.
        /// </summary>
        public static ProjectInfoState Reduce(ProjectInfoState state, Message message)
        {
            switch (message.MessageType)
            {
                case FetchProjectInformationStarted.Type:

                    state.IsFetching = true;
                    state.ErrorMessage = null;

                    return state;


                case FetchProjectInformationFailed.Type:

                    var failed = message.To<FetchProjectInformationFailed>();

                    state.IsFetching = false;
                    // LastUpdated is set on failure as well, so it records the last attempt that
                    // finished, not the last successful one.
                    state.ErrorMessage = failed.Exception.NiceMessage();
                    state.LastUpdated = DateTime.Now;

                    return state;


                case FetchProjectInformationSuccess.Type:

                    var success = message.To<FetchProjectInformationSuccess>();

                    state.IsFetching = false;
                    state.ErrorMessage = null;
                    state.BoreholeInformation = success.BoreholeInformation;
                    state.LastUpdated = DateTime.Now;

                    return state;
                // This case matches on a string literal, not a Type constant. It only updates the
                // timestamp and does not touch the borehole data.
                case "FetchBoxesSuccess":
                    state.BoxDataChanged = DateTime.Now;
                    return state;
                 // Unselecting a project does not clear the borehole information; it stays in
                 // state until a later fetch replaces it.
                 case UnselectProject.Type:
                    return state;
                default:
                    return state;
            }
        }

        /// <summary>
        /// Basic information about the boreholes
        /// </summary>
        public IEnumerable<BoreholeInformation> BoreholeInformation { get; set; } = Enumerable.Empty<BoreholeInformation>();
    }
}
