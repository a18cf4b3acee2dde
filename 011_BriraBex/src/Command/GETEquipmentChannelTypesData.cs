/*
 * Describes the JSON shapes for equipment channel types. There is a full record, a base that holds
 * only the name, a subclass that adds the ID, and a key that holds only the ID.
 */
using Newtonsoft.Json;

namespace BriraBex.Command
{
    public class GETEquipmentChannelTypesData : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentChannelTypeID")]
        public int? EquipmentChannelTypeID { get; set; }

        [JsonProperty(PropertyName = "EquipmentChannelTypeName")]
        public string EquipmentChannelTypeName { get; set; }

        public GETEquipmentChannelTypesData() { }
    }

    /// <summary>
    /// Holds just the type name, the part of a type that exists without an ID.
    /// </summary>
    public class EquipmentChannelTypeBase : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentChannelTypeName")]
        public string EquipmentChannelTypeName { get; set; }

        public EquipmentChannelTypeBase() { }
    }

    /// <summary>
    /// Inherits the name from EquipmentChannelTypeBase, so its JSON carries both the ID and the
    /// name.
    /// </summary>
    public class EquipmentChannelType : EquipmentChannelTypeBase
    {
        [JsonProperty(PropertyName = "EquipmentChannelTypeID")]
        public int? EquipmentChannelTypeID { get; set; }

        public EquipmentChannelType() { }
    }

    /// <summary>
    /// Holds only the type ID, for calls that need the identifier alone.
    /// </summary>
    public class EquipmentChannelTypeKey : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentChannelTypeID")]
        public int? EquipmentChannelTypeID { get; set; }

        public EquipmentChannelTypeKey() { }
    }
}
