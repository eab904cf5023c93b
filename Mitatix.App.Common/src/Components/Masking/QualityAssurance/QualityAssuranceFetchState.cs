using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Messages;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance
{
    /// <summary>
    /// Fetch state for the quality assurance and quality control 
    /// block of the Redux state. This class uses the reducer pattern
    /// to update values when a dispatch call has been completed with the 
    /// appropriate message.
    /// </summary>
    public class QualityAssuranceFetchState
    {
        /// <summary>
        /// State reducer. Takes in the current state and uses the 
        /// message passed to update that state. This method is passed
        /// directly to the redux store to be used when a dispatch has 
        /// been executed.
        /// 
        /// This fetch reducer allows state to be updated based on certain fetch
        /// action messages for quality control metadata.
        /// </summary>
        /// <param name="state">
        /// Current state of the application, specifically the quality assurance and
        /// quality control metadata.
        /// </param>
        /// <param name="message">Message to update the data with.</param>
        /// <returns>
        /// Returns the updated quality assurance state. This allows the data to be 
        /// piped into another reducer to be transformed.
        /// </returns>
        public static QualityAssuranceState Reduce(QualityAssuranceState state, Message message)
        {
            // The state is mutated in place and the same instance is returned, so later reducers
            // in the chain see these changes.
            switch (message.MessageType)
            {
                case FetchBoreholeQualityAssuranceStarted.Type:
                    var startedMessage = message.To<FetchBoreholeQualityAssuranceStarted>();

                    // Get-or-create means a started message for an unseen project or borehole
                    // creates empty entries rather than failing.
                    state.GetOrCreateBoreholeQAQCStateUpdateObject(startedMessage.ProjectId, startedMessage.BoreholeId).Start(UpdateActivity.Fetch);
                    break;

                case FetchBoreholeQualityAssuranceSuccess.Type:
                    var successMessage = message.To<FetchBoreholeQualityAssuranceSuccess>();
                    // Convert uses Dictionary.Add keyed on the box id, so a payload with two
                    // entries for the same box throws here.
                    state.GetOrCreateBoreholeQAQCStateUpdateObject(successMessage.ProjectId, successMessage.BoreholeId).Success(Convert(successMessage.BoreholeMetaData));
                    break;

                case FetchBoreholeQualityAssuranceFailed.Type:
                    var failedMessage = message.To<FetchBoreholeQualityAssuranceFailed>();
                    state.GetOrCreateBoreholeQAQCStateUpdateObject(failedMessage.ProjectId, failedMessage.BoreholeId).Failure(failedMessage.Exception);
                    break;

                case Actions.UpdateQualityAssuranceSuccess.Type:
                    var updateMessage = message.To<Actions.UpdateQualityAssuranceSuccess>();
                    state.SetSensorQAQCMetaDataForBox(updateMessage.ProjectId, updateMessage.BoreholeId, updateMessage.BoxId, updateMessage.Sensor, updateMessage.OverrideObject);
                    break;

                case Actions.FetchProjectQualityAssuranceStarted.Type:
                    var fetchProjectQAStarted = message.To<Actions.FetchProjectQualityAssuranceStarted>();
                    state.GetOrCreateProjectQAQCStateUpdateObject(fetchProjectQAStarted.ProjectId).Start(UpdateActivity.Fetch);
                    break;

                case Actions.FetchProjectQualityAssuranceCompleted.Type:
                    var fetchProjectQACompleted = message.To<Actions.FetchProjectQualityAssuranceCompleted>();
                    state.GetOrCreateProjectQAQCStateUpdateObject(fetchProjectQACompleted.ProjectId).Stop();
                    break;

                case Actions.FetchProjectQualityAssuranceSuccess.Type:
                    var fetchProjectQASucess = message.To<Actions.FetchProjectQualityAssuranceSuccess>();
                    // The project entry is replaced wholesale by ConvertToProject, so boreholes
                    // that are absent from this payload drop out of the project dictionary.
                    state.GetOrCreateProjectQAQCStateUpdateObject(fetchProjectQASucess.ProjectId).Success(ConvertToProject(fetchProjectQASucess.ProjectMetaData));

                    // The boreholes are written a second time through the get-or-create path so
                    // that each borehole's own update object also records success.
                    var boreholeGroup = fetchProjectQASucess.ProjectMetaData.GroupBy(x => x.boreholeId);
                    foreach(var borehole in boreholeGroup)
                    {
                        // Each borehole's boxes are passed through the same Convert, so duplicate
                        // box ids within one borehole throw, as they do for a single-borehole
                        // fetch.
                        state.GetOrCreateBoreholeQAQCStateUpdateObject(fetchProjectQASucess.ProjectId, borehole.Key).Success(Convert(borehole));
                    }

                    break;

                case Actions.FetchProjectQualityAssuranceFailed.Type:
                    var fetchProjectQAFailed = message.To<Actions.FetchProjectQualityAssuranceFailed>();
                    state.GetOrCreateProjectQAQCStateUpdateObject(fetchProjectQAFailed.ProjectId).Failure(fetchProjectQAFailed.Exception);
                    break;

                default:
                    break;
            }
            return state;
        }

        /// <summary>
        /// Converts an enumeration of box quality assurance
        /// data transfer objects into a dictionary, the quality pertaining to the
        /// box identifier.
        /// </summary>
        /// <param name="metaData">The quality meta data we will transform.</param>
        /// <returns>Dictionary of quality assurance meta data for a given box.</returns>
        private static Dictionary<string,BoxQAQCMetaDataDto> Convert(IEnumerable<BoxQAQCMetaDataDto> metaData)
        {
            // The result is keyed on the box id, _id, so each box appears once; an empty input
            // gives an empty dictionary.
            var convertedObject = new Dictionary<string, BoxQAQCMetaDataDto>();

            foreach(var data in metaData)
            {
                convertedObject.Add(data._id, data);
            }

            return convertedObject;
        }

        private static Dictionary<string, UpdateObject<Dictionary<string, BoxQAQCMetaDataDto>>> ConvertToProject(IEnumerable<BoxQAQCMetaDataDto> metaData)
        {
            var convertedObject = new Dictionary<string, UpdateObject<Dictionary<string, BoxQAQCMetaDataDto>>>();

            // Grouping on boreholeId gives one entry per borehole, so the Add below cannot collide
            // on the borehole key.
            var boreholeGroup = metaData.GroupBy(x => x.boreholeId);

            foreach(var borehole in boreholeGroup)
            {
                // Each borehole starts from an empty wrapped dictionary and is then marked
                // successful with its converted boxes.
                convertedObject.Add(borehole.Key, new UpdateObject<Dictionary<string, BoxQAQCMetaDataDto>>(new Dictionary<string, BoxQAQCMetaDataDto>()));

                convertedObject[borehole.Key].Success(Convert(borehole));
            }

            return convertedObject;
        }
    }
}
