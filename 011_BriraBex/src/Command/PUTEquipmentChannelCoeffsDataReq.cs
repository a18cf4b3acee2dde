/*
 * Builds the JSON body for updating a coefficient record. It holds the name, the channel, the
 * timestamp and six coefficients, but no ID. The body can be filled field by field, or copied from
 * a fetched GETEquipmentChannelCoeffsData or from the combined POSTorPUT request.
 */
using Newtonsoft.Json;
using System;

namespace BriraBex.Command
{
    public class PUTEquipmentChannelCoeffsDataReq : JsonExtensions
    {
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

        public PUTEquipmentChannelCoeffsDataReq()
        { }

        /// <summary>
        /// Turns a fetched record into an update body by copying every field except
        /// EquipmentChannelCoefID. A caller can therefore change some fields and send the rest
        /// unchanged.
        /// </summary>
        public PUTEquipmentChannelCoeffsDataReq(GETEquipmentChannelCoeffsData data)
        {
            EquipmentChannelCoefName = data.EquipmentChannelCoefName;
            EquipmentChannelID = data.EquipmentChannelID;
            Timestamp = data.Timestamp;
            Coef1 = data.Coef1;
            Coef2 = data.Coef2;
            Coef3 = data.Coef3;
            Coef4 = data.Coef4;
            Coef5 = data.Coef5;
            Coef6 = data.Coef6;
        }

        /// <summary>
        /// Copies the same nine fields from the combined request and drops its
        /// EquipmentChannelCoefID. A null argument throws on the first access.
        /// </summary>
        public PUTEquipmentChannelCoeffsDataReq(POSTorPUTEquipmentChannelCoeffsDataReq data)
        {
            EquipmentChannelCoefName = data.EquipmentChannelCoefName;
            EquipmentChannelID = data.EquipmentChannelID;
            Timestamp = data.Timestamp;
            Coef1 = data.Coef1;
            Coef2 = data.Coef2;
            Coef3 = data.Coef3;
            Coef4 = data.Coef4;
            Coef5 = data.Coef5;
            Coef6 = data.Coef6;
        }
    }
}
