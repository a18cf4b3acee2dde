/*
 * Combined coefficient request that holds every field of both the POST and the PUT bodies,
 * including the ID. PUTEquipmentChannelCoeffsDataReq has a constructor that copies from it,
 * leaving out the ID.
 */
using Newtonsoft.Json;
using System;

namespace BriraBex.Command
{
    public class POSTorPUTEquipmentChannelCoeffsDataReq : JsonExtensions
    {
        /// <summary>
        /// Unlike the POST and PUT coefficient bodies, this type carries EquipmentChannelCoefID,
        /// and the conversion to the PUT body does not copy it.
        /// </summary>
        [JsonProperty(PropertyName = "EquipmentChannelCoefID")]
        public int? EquipmentChannelCoefID { get; set; }

        [JsonProperty(PropertyName = "EquipmentChannelCoefName")]
        public string EquipmentChannelCoefName { get; set; }

        [JsonProperty(PropertyName = "EquipmentChannelID")]
        public int? EquipmentChannelID { get; set; }

        [JsonProperty(PropertyName = "Timestamp")]
        public DateTime? Timestamp { get; set; }

        [JsonProperty(PropertyName = "Coef1")]
        public double? Coef1 { get; set; }

        [JsonProperty(PropertyName = "Coef2")]
        public double? Coef2 { get; set; }

        [JsonProperty(PropertyName = "Coef3")]
        public double? Coef3 { get; set; }

        [JsonProperty(PropertyName = "Coef4")]
        public double? Coef4 { get; set; }

        [JsonProperty(PropertyName = "Coef5")]
        public double? Coef5 { get; set; }

        [JsonProperty(PropertyName = "Coef6")]
        public double? Coef6 { get; set; }

        /// <summary>
        /// Public and parameterless, so the object can be built with property setters or by
        /// deserialization, and each field starts out null.
        /// </summary>
        public POSTorPUTEquipmentChannelCoeffsDataReq() { }
    }
}
