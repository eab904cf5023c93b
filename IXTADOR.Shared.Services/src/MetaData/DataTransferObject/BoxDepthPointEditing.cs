/*
 * Describes one depth point placed on a box image: its ids, depth value, PercX/PercY position,
 * colour as separate R, G and B integers plus a hex string, an edit flag and the sensors it
 * applies to. JsonIgnore keeps the transfer context out of JSON.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.DataTransferObjects;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.MetaData.DataTransferObject
{
    public class BoxDepthPointEditing : IMetaDataTransferContext, IDepthPoint
    {
        public string DepthPointId { get; set; }
        public string _id { get; set; }
        public int B { get; set; }
        public string BoreholeId { get; set; }
        public string BoxId { get; set; }
        public bool CanEdit { get; set; }
        public double DepthPointPercX { get; set; }
        public double DepthPointPercY { get; set; }
        public double DepthValue { get; set; }
        public int G { get; set; }
        public string ProjectId { get; set; }
        public int R { get; set; }
        public string RgbHex { get; set; }
        public IReadOnlyList<Sensor> Sensors { get; set; }
        [JsonIgnore]
        public MetaDataTransferContext MetaDataTransferContext { get; set; }
    }
}
