using Mitatix.App.Common.Components.Masking.QualityAssurance.Actions;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Dtos;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance
{
    /// <summary>
    /// Redux state for holding the staged quality assurance values stored against a borehole.
    /// </summary>
    public class TrayMaskQaqcOverrideState
    {
        /// <summary>
        /// Gets or sets the overrides that are currently set for specific sensors.
        /// </summary>
        public Dictionary<string, IEnumerable<TrayQaqcIdentifier>> OverrideValues = new Dictionary<string, IEnumerable<TrayQaqcIdentifier>>();

        /// <summary>
        /// Gets or sets a change datetime to trigger update events for the view
        /// </summary>
        public DateTime? ChangedDate;


        /// <summary>
        /// Reduce the state based on a <see cref="Message"/>.
        /// </summary>
        /// <param name="state">The state that will be reduced.</param>
        /// <param name="message">The message that will update the state.</param>
        /// <returns>
        /// Returns the updated quality assurance state. This allows the data to be 
        /// piped into another reducer to be transformed.
        /// </returns>
        public static QualityAssuranceState Reduce(QualityAssuranceState state, Message message)
        {
            // The override sub-state is edited in place; only the override values for the borehole
            // named in the message change.
            var currentState = state.TrayMaskOverride;
            switch (message.MessageType)
            {
                case CreateQaqcOverrideItem.Type:
                    var createMessage = message.To<CreateQaqcOverrideItem>();
                    if (message == null)
                    {
                        break;
                    }

                    // GetOverrideValues adds an empty entry for a borehole it has not seen yet, so
                    // the read here also registers the borehole.
                    var newOverrides = GetUpdatedOverrideValues(currentState.GetOverrideValues(createMessage.BoreholeId), createMessage);
                    currentState.OverrideValues[createMessage.BoreholeId] = newOverrides;
                    // Setting ChangedDate is what signals the view to refresh; the dictionary
                    // contents alone may not register as a change.
                    currentState.ChangedDate = DateTime.Now;
                    break;
                case SubmitQaqcOverrideItemsSuccess.Type:
                    var successMessage = message.To<SubmitQaqcOverrideItemsSuccess>();
                    // Only items that were submitted without an exception are cleared, so failed
                    // items stay staged and can be resubmitted.
                    var newSuccessOverrides = GetUpdatedOverrideValues(currentState.GetOverrideValues(successMessage.BoreholeId), successMessage);
                    currentState.OverrideValues[successMessage.BoreholeId] = newSuccessOverrides;
                    currentState.ChangedDate = DateTime.Now;

                    break;
                default:
                    break;
            }

            return state;
        }

        /// <summary>
        /// Gets the updated sensor override on a borehole.
        /// </summary>
        /// <param name="input">The current list of overrides for a borehole.</param>
        /// <param name="message">The message to update that list based on.</param>
        /// <returns>An updated enumeration of overrides.</returns>
        static IEnumerable<TrayQaqcIdentifier> GetUpdatedOverrideValues(IEnumerable<TrayQaqcIdentifier> input, CreateQaqcOverrideItem message)
        {
            // The identifier is compared through Contains and Remove, so matching depends on
            // TrayQaqcIdentifier's equality and therefore on these six fields, Qaqc included.
            var trayQaqcIdentifier = new TrayQaqcIdentifier()
            {
                ProjectId = message.ProjectId,
                BoreholeId = message.BoreholeId,
                BoxId = message.BoxId,
                EditingState = message.EditingState,
                Sensor = message.Sensor,
                Qaqc = message.Qaqc
            };

            // The result is a copy, so the enumeration already held in state is not mutated.
            var output = new List<TrayQaqcIdentifier>(input);
            // A true value stages the item and skips duplicates; any other value, whether false or
            // null, removes a matching item.
            if (message.Qaqc == true)
            {
                if (!output.Contains(trayQaqcIdentifier))
                {
                    output.Add(trayQaqcIdentifier);
                }
            }
            else
            {
                if (input.Contains(trayQaqcIdentifier))
                {
                    output.Remove(trayQaqcIdentifier);
                }
            }

            return output;
        }

        /// <summary>
        /// Gets the updated sensor override on a borehole.
        /// </summary>
        /// <param name="input">The current list of overrides for a borehole.</param>
        /// <param name="message">The message to update that list based on.</param>
        /// <returns>An updated enumeration of overrides.</returns>
        static IEnumerable<TrayQaqcIdentifier> GetUpdatedOverrideValues(IEnumerable<TrayQaqcIdentifier> input, SubmitQaqcOverrideItemsSuccess message)
        {
            // A copy is made so that the stored enumeration stays untouched until it is
            // reassigned.
            var output = new List<TrayQaqcIdentifier>(input);

            foreach (var item in message.Items)
            {
                if (item.Exception == null)
                {
                    if (output.Contains(item))
                    {
                        // List.Remove takes out only the first match, and the Add path never
                        // inserts duplicates.
                        output.Remove(item);
                    }

                }
                
            }
            return output;
        }
    }

    /// <summary>
    /// Selector class for getting information on the staged quality assurance information.
    /// </summary>
    public static class Selectors
    {
        /// <summary>
        /// Gets the staged override values for a given borehole.
        /// </summary>
        /// <param name="state">The state containing the data.</param>
        /// <param name="boreholeId">The borehole we need information for.</param>
        /// <returns>The enumeration of staged quality assurance values.</returns>
        public static IEnumerable<TrayQaqcIdentifier> GetOverrideValues(this TrayMaskQaqcOverrideState state, string boreholeId)
        {
            // Missing boreholes get the shared empty enumeration, which is also stored, so this
            // read mutates state.
            var output = Enumerable.Empty<TrayQaqcIdentifier>();
            if (state.OverrideValues.ContainsKey(boreholeId))
            {
                output = state.OverrideValues[boreholeId];
            }
            else
            {
                state.OverrideValues.Add(boreholeId, output);
            }
            return output;
        }
    }
}
