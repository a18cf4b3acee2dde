/*
 * Builds the JSON body for creating a coefficient record. It holds every coefficient field except
 * EquipmentChannelCoefID. Instances come from either a constructor whose only required argument is
 * the name or a copy of another request, because the parameterless constructor is private.
 */
using Newtonsoft.Json;
using System;

namespace BriraBex.Command
{
    public class POSTEquipmentChannelCoeffsDataReq : JsonExtensions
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

        /// <summary>
        /// Because this is private, code outside the class cannot write new without arguments and
        /// must go through the name-taking or copying constructor.
        /// </summary>
        private POSTEquipmentChannelCoeffsDataReq() { }

        /// <summary>
        /// Only the name is positional; other values can be passed by name. For example, ("Gain",
        /// coef1: 1.5) sets Coef1 to 1.5 and leaves the channel, the timestamp and Coef2 to Coef6
        /// null.
        /// </summary>
        public POSTEquipmentChannelCoeffsDataReq(
            string equipmentChannelCoefName, int? equipmentChannelID = null,
            DateTime? timestamp = null, double? coef1 = null, double? coef2 = null,
            double? coef3 = null, double? coef4 = null, double? coef5 = null,
            double? coef6 = null)
        {
            EquipmentChannelCoefName = equipmentChannelCoefName;
            EquipmentChannelID = equipmentChannelID;
            Timestamp = timestamp;
            Coef1 = coef1;
            Coef2 = coef2;
            Coef3 = coef3;
            Coef4 = coef4;
            Coef5 = coef5;
            Coef6 = coef6;
        }

        /// <summary>
        /// Copies all nine fields one by one from another request of this type; a null argument
        /// throws on the first access.
        /// </summary>
        public POSTEquipmentChannelCoeffsDataReq(POSTEquipmentChannelCoeffsDataReq data)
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
