/*
 * Models the QA/QC progress of one borehole. BoreholeQAQCState holds a GeneralState for depth
 * points and one for depth segment editing, plus per-sensor classification states and
 * per-lithology core-logging states. Every state carries the StateBase fields (modification time,
 * user, completion, owning ids), and a GeneralState adds a History list of earlier StateBase
 * entries. The extension classes map this model to and from BoreholeQAQCStateDto.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.DataTransferObjects;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.MetaData.DataTransferObject
{
    public class GeneralState : StateBase
    {
        public List<StateBase> History { get; set; }
    }

    public class ClassificationQAQCState : GeneralState, ISensorTitle
    {
        public ClassificationGroup ClassificationGroup { get; set; }

        public Sensor SensorId { get; set; }

        /// <summary>
        /// Computed from SensorId on every read and has no setter, so JSON deserialization cannot
        /// set it.
        /// </summary>
        public string SensorTitle => SensorId.GetName();
    }

    public class LithologyQAQCState : GeneralState

    {
        public string LithologyName { get; set; }
    }

    public class StateBase
    {
        public long DateModified { get; set; }
        public StateUser User { get; set; }
        public bool Completed { get; set; }
        public long? CompletedDate { get; set; }
        /// <summary>
        /// typeof(StateBase) is fixed at compile time, so GeneralState and its subclasses also
        /// default to "StateBase" unless Type is assigned.
        /// </summary>
        public string Type { get; set; } = typeof(StateBase).Name;
        public string BoreholeId { get; set; }
        public string ProjectId { get; set; }
    }

    public class StateUser
    {
        public string _id { get; set; }
        public string username { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string email { get; set; }
    }


    public class BoreholeQAQCState : IMetaDataTransferContext, IBoreholeQAQCState
    {
        public string _id { get; set; }
        public string ProjectId { get; set; }
        public GeneralState DepthPoints { get; set; }
        public GeneralState DepthSegmentEditing { get; set; }
        public List<ClassificationQAQCState> SpectralClassification { get; set; }
        public List<LithologyQAQCState> CoreLogging { get; set; }
        /// <summary>
        /// JsonIgnore keeps the transfer context out of serialized JSON.
        /// </summary>
        [JsonIgnore]
        public MetaDataTransferContext MetaDataTransferContext { get; set; }
    }
}
