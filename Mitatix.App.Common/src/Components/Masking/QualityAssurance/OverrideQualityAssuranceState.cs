/*
 * Holds the progress and error of submitting quality assurance overrides and reduces the override
 * messages on the quality assurance state. Start marks the override as running and clears the
 * error; success applies each item's result to the borehole's cached box metadata and keeps the
 * last item error, if any; failure stores the exception; clearing drops the error. ChangedDate is
 * set on each of these, from the message time where the message carries one and otherwise from the
 * clock, so observers see every transition.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Actions;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Quality;
using System.Linq;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance
{
    public class OverrideQualityAssuranceState
    {
        public bool IsOverriding { get; internal set; }

        public DateTime? ChangedDate { get; internal set; }

        public Exception Exception { get; internal set; }

        public bool HasError => this.Exception != null;

        /// <summary>
        /// ErrorMessage is null whenever there is no exception, so bindings can show it directly.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                if (!this.HasError)
                {
                    return null;
                }
                return this.Exception.Message;
            }
        }

        public static QualityAssuranceState Reduce(QualityAssuranceState state, Redux.Message message)
        {
            switch (message.MessageType)
            {
                case "SubmitQaqcOverrideItemsStarted":
                {
                    state.Override.ChangedDate = DateTime.Now;
                    state.Override.IsOverriding = true;
                    state.Override.Exception = null;
                }
                    break;
                case SubmitQaqcOverrideItemsSuccess.Type:
                {
                    var m = message.To<SubmitQaqcOverrideItemsSuccess>();

                    // A success message can still carry failed items, so HasError may be true
                    // after a success.
                    state.Override.Exception = OverrideSensorQAQCMetaData(state, m);
                    state.Override.ChangedDate = m.Time;
                    state.Override.IsOverriding = false;
                }
                    break;
                case SubmitQaqcOverrideItemsFailed.Type:
                {
                    var m = message.To<SubmitQaqcOverrideItemsFailed>();

                    state.Override.ChangedDate = m.Time;
                    state.Override.Exception = m.Exception;
                    state.Override.IsOverriding = false;
                }
                    break;
                case ClearQualityAssuranceOverrideError.Type:
                {
                    state.Override.Exception = null;
                    state.Override.ChangedDate = DateTime.Now;
                }
                    break;
            }

            return state;
        }

        private static Exception OverrideSensorQAQCMetaData(
            QualityAssuranceState state,
            SubmitQaqcOverrideItemsSuccess message)
        {
            Exception ex = null;

            Dictionary<string, BoxQAQCMetaDataDto> s =
                QualityAssuranceStateSelectors.GetBoreholeQAQCState(state, message.ProjectId, message.BoreholeId);

            // Without cached QAQC data for this project and borehole, nothing is updated and no
            // error is returned.
            if (s == null)
            {
                return ex;
            }

            foreach (var success in message.Items)
            {
                // Items for boxes not in the cache are skipped unless they carry an exception; of
                // the failed items, the last one in the list is the one returned.
                if (s.ContainsKey(success.BoxId) && success.Exception == null)
                {
                    var boxDto = s[success.BoxId];
                    // The item's sensor must be in that box's sensor list, otherwise First throws.
                    var sensor = boxDto.sensor.First(x => x.sensorId == success.Sensor);

                    switch (success.EditingState)
                    {
                        case NavigationState.EditingState.BoxMaskEditing:
                        {
                            sensor.boxMaskQAQC = true;
                            // The box flag becomes true only when every sensor's flag is true,
                            // with a null flag counting as false; for example, sensor flags of
                            // true and null give false.
                            boxDto.boxMaskQAQC =
                                boxDto.sensor.All(x => x.boxMaskQAQC.GetValueOrDefault());
                        }
                            break;
                        case NavigationState.EditingState.CoreMaskEditing:
                        {
                            sensor.coreMaskQAQC = true;
                            boxDto.coreMaskQAQC =
                                boxDto.sensor.All(x => x.coreMaskQAQC.GetValueOrDefault());
                        }
                            break;
                    }
                }
                else
                {
                    if (success.Exception != null)
                    {
                        ex = success.Exception;
                    }
                }
            }

            return ex;
        }
    }
}
