/*
 * Describes the JSON shapes of an equipment channel coefficient record. There is a full record,
 * with its ID, name, channel, timestamp and six coefficients, and a key type that carries only the
 * ID. Every value is nullable, so a field missing from a reply stays null after deserialization.
 */
using Newtonsoft.Json;
using System;

namespace BriraBex.Command
{
    public class GETEquipmentChannelCoeffsData : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentChannelCoefID")]
        public int? EquipmentChannelCoefID { get; set; }

        [JsonProperty(PropertyName = "EquipmentChannelCoefName")]
        public string EquipmentChannelCoefName { get; set; }

        [JsonProperty(PropertyName = "EquipmentChannelID")]
        public int? EquipmentChannelID { get; set; }

        [JsonProperty(PropertyName = "Timestamp")]
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// Coef1 through Coef6 are independent nullable numbers, and none of them is required to be
        /// present.
        /// </summary>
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

        public GETEquipmentChannelCoeffsData()
        { }
        /// <summary>
        /// Sets only the ID, which is enough for a record used as a lookup by coefficient ID.
        /// </summary>
        public GETEquipmentChannelCoeffsData(int? equipmentChannelCoefID)
        {
            EquipmentChannelCoefID = equipmentChannelCoefID;
        }
    }

    /// <summary>
    /// Holds just the coefficient ID, for calls that need the identifier without the rest of the
    /// record.
    /// </summary>
    public class EquipmentChannelCoeffsKey : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentChannelCoefID")]
        public int? EquipmentChannelCoefID { get; set; }

        public EquipmentChannelCoeffsKey() { }
    }
}
