/*
 * Reads and writes the nested QAQC metadata in QualityAssuranceState, which is keyed by project,
 * then borehole, then box id. The GetOrCreate methods insert empty update objects for missing
 * keys, and the fetch reducer uses them before recording start, success or failure. The plain Get
 * methods return null or an empty object instead, so reading never adds entries.
 * SetSensorQAQCMetaDataForBox changes one sensor of a stored box in place and then recomputes that
 * box's summary flags from all of its sensors.
 */
using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance
{
    /// <summary>
    /// Selectors for reading and updating the sensor quality assurance and sensor quality control metadata.
    /// </summary>
    public static class QualityAssuranceStateSelectors
    {
        /// <summary>
        /// This is a lazy iterator, so the lookup runs when enumeration starts, not when the method
        /// is called. An unknown project or borehole yields an empty sequence, and boxes come out
        /// in the borehole dictionary's order.
        /// </summary>
        public static IEnumerable<BoxQAQCMetaDataDto> GetSensorQAQCMetaDataForBorehole(this QualityAssuranceState state, string projectId, string boreholeId)
        { 
            var boreholeState = GetBoreholeQAQCState(state, projectId, boreholeId);
            
            if(boreholeState == null)
            {
                yield break;
            }

            foreach (var value in boreholeState)
            {
                yield return value.Value;
            } 
        }

        public static UpdateObject<Dictionary<string, UpdateObject<Dictionary<string, BoxQAQCMetaDataDto>>>> GetOrCreateProjectQAQCStateUpdateObject(this QualityAssuranceState state, string projectId)
        {
            // A missing project is stored with an update object wrapping an empty borehole
            // dictionary, so later calls return the same stored instance.
            if (state.QAQCMetaData.ContainsKey(projectId) == false)
            {
                state.QAQCMetaData[projectId] = new UpdateObject<Dictionary<string, UpdateObject<Dictionary<string, BoxQAQCMetaDataDto>>>>(new Dictionary<string, UpdateObject<Dictionary<string, BoxQAQCMetaDataDto>>>());
            }

            return state.QAQCMetaData[projectId];
        }

        public static UpdateObject<Dictionary<string, BoxQAQCMetaDataDto>> GetOrCreateBoreholeQAQCStateUpdateObject(this QualityAssuranceState state, string projectId, string boreholeId)
        {
            // This creates the project entry as well if it is absent, so a borehole-level message
            // that arrives before any project-level message still has an entry to update.
            var projectObject = GetOrCreateProjectQAQCStateUpdateObject(state, projectId);

            if (!projectObject.Object.ContainsKey(boreholeId))
            {
                projectObject.Object[boreholeId] = new UpdateObject<Dictionary<string, BoxQAQCMetaDataDto>>(new Dictionary<string, BoxQAQCMetaDataDto>());
            }

            return projectObject.Object[boreholeId];
        }

        /// <summary>
        /// This is read-only: an unknown project or borehole yields an empty update object that is
        /// not stored, so view models can read the state without writing it.
        /// </summary>
        public static UpdateObject<Dictionary<string, BoxQAQCMetaDataDto>> GetBoreholeQAQCStateUpdateObject(this QualityAssuranceState state, string projectId, string boreholeId)
        {
            var projectState = GetProjectQAQCState(state, projectId);

            if (projectState == null || !projectState.ContainsKey(boreholeId))
            {
                return new UpdateObject<Dictionary<string, BoxQAQCMetaDataDto>>(new Dictionary<string, BoxQAQCMetaDataDto>());
            }

            return projectState[boreholeId];
        }

        public static Dictionary<string, UpdateObject<Dictionary<string, BoxQAQCMetaDataDto>>> GetProjectQAQCState(this QualityAssuranceState state, string projectId)
        {
            // An unknown project gives null, not an empty dictionary, and callers below test for
            // that null.
            if(!state.QAQCMetaData.ContainsKey(projectId))
            {
                return null;
            }

            return state.QAQCMetaData[projectId].Object;
        }

        public static Dictionary<string, BoxQAQCMetaDataDto> GetBoreholeQAQCState(this QualityAssuranceState state, string projectId, string boreholeId)
        {
            var projectState = GetProjectQAQCState(state, projectId);

            if (projectState != null)
            {
                // A missing project or borehole gives null and stores nothing.
                if (!projectState.ContainsKey(boreholeId))
                {
                    return null;
                }

                return projectState[boreholeId].Object;
            }

            return null;

        }

        public static BoxQAQCMetaDataDto GetSensorQAQCMetaDataForBox(this QualityAssuranceState state, string projectId, string boreholeId, string boxId)
        {
            var boreholeQAQCState = GetBoreholeQAQCState(state, projectId, boreholeId);

            if (boreholeQAQCState != null)
            {
                // This returns the stored DTO itself, so changes made to it update the state
                // directly; it gives null when the project, borehole or box is absent.
                if (boreholeQAQCState.ContainsKey(boxId))
                {
                    return boreholeQAQCState[boxId];
                }
            }

            return null;
        }

        public static void SetSensorQAQCMetaDataForBox(this QualityAssuranceState state, 
            string projectId, 
            string boreholeId, 
            string boxId, 
            IXTADOR.Shared.Services.Sensor sensorId, 
            IXTADOR.Shared.Services.ProductOverride.OverrideQaqcDataObject overrideQaqcDataObject)
        {
            var metaDataDto = GetSensorQAQCMetaDataForBox(state, projectId, boreholeId, boxId);

            // An override for a box that has not been fetched is dropped and leaves the state
            // unchanged.
            if(metaDataDto == null)
            {
                return;
            }

            // Sensors are matched by sensorId. If none matches, nothing changes, and that includes
            // the box-level flags below.
            var sensor = metaDataDto.sensor.FirstOrDefault(x => x.sensorId == sensorId);

            if(sensor != null)
            {
                // A null field in the override means leave the value as it is, so only the fields
                // that are set get copied.
                if(overrideQaqcDataObject.boxMaskQAQC != null)
                {
                    sensor.boxMaskQAQC = overrideQaqcDataObject.boxMaskQAQC;
                }
                if (overrideQaqcDataObject.coreMaskComplete != null)
                {
                    sensor.coreMaskCompleted = overrideQaqcDataObject.coreMaskComplete;

                    // Marking the core mask as completed, or as passing QAQC, clears any earlier
                    // rejection.
                    if(overrideQaqcDataObject.coreMaskComplete.Value == true)
                    {
                        sensor.coreMaskRejected = false;
                    }
                }
                if (overrideQaqcDataObject.coreMaskQAQC != null)
                {
                    sensor.coreMaskQAQC = overrideQaqcDataObject.coreMaskQAQC;

                    if (overrideQaqcDataObject.coreMaskQAQC.Value == true)
                    {
                        sensor.coreMaskRejected = false;
                    }
                }
                if (overrideQaqcDataObject.coreMaskRejected != null)
                {
                    sensor.coreMaskRejected = overrideQaqcDataObject.coreMaskRejected;

                    // Rejection is applied after completion and QAQC, so it wins. For example, an
                    // override with coreMaskComplete true and coreMaskRejected true ends with
                    // completed false, QAQC false and rejected true.
                    if (overrideQaqcDataObject.coreMaskRejected.Value == true)
                    {
                        sensor.coreMaskCompleted = false;
                        sensor.coreMaskQAQC = false;
                    }
                }
                if (overrideQaqcDataObject.coreMaskRejectedReason != null)
                {
                    sensor.coreMaskRejectedReason = overrideQaqcDataObject.coreMaskRejectedReason;
                }

                // Update the box mask values based on this
                metaDataDto.boxMaskQAQC = metaDataDto.sensor.All(x =>
                {
                    // A null counts as passing, so each box flag is true when every sensor is true
                    // or null. For example, true and null gives true, while true and false gives
                    // false; an empty sensor list gives true.
                    if (x.boxMaskQAQC == null)
                    {
                        return true;
                    }

                    return x.boxMaskQAQC.Value;
                });

                metaDataDto.coreMaskQAQC = metaDataDto.sensor.All(x =>
                {
                    if (x.coreMaskQAQC == null)
                    {
                        return true;
                    }

                    return x.coreMaskQAQC.Value;
                });

                metaDataDto.coreMaskCompleted = metaDataDto.sensor.All(x =>
                {
                    if (x.coreMaskCompleted == null)
                    {
                        return true;
                    }

                    return x.coreMaskCompleted.Value;
                });

                // The box counts as rejected if any sensor is rejected, with null counting as not
                // rejected. An empty sensor list gives false.
                metaDataDto.coreMaskRejected = metaDataDto.sensor.Any(x =>
                {
                    if (x.coreMaskRejected == null)
                    {
                        return false;
                    }

                    return x.coreMaskRejected.Value;
                });
            }
        }
    }
}
