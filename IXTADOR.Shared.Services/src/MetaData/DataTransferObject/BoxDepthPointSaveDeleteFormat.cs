/*
 * Holds the same depth-point data as BoxDepthPointEditing, with no DepthPointId. Ids, depth,
 * position and hex colour use camel-case names, while R, G, B and Sensors keep upper-case names.
 * JsonIgnore keeps the transfer context out of JSON.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.DataTransferObjects;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.MetaData.DataTransferObject
{
    public class BoxDepthPointSaveDeleteFormat : IMetaDataTransferContext
    {
        public string _id { get; set; }
        public string boreholeId { get; set; }
        public string boxId { get; set; }
        public bool canEdit { get; set; }
        public double depthValue { get; set; }
        public string projectId { get; set; }

        public int B { get; set; }
        public double depthPointPercX { get; set; }
        public double depthPointPercY { get; set; }
        public int G { get; set; }
        public int R { get; set; }
        public string rgbHex { get; set; }
        public IReadOnlyList<Sensor> Sensors { get; set; }
        [JsonIgnore]
        public MetaDataTransferContext MetaDataTransferContext { get; set; }
    }
}
