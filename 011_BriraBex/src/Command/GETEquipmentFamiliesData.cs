/*
 * Describes the JSON shapes for equipment families. There is a full record, a base that holds only
 * the name, a subclass that adds the ID, and a key that holds only the ID.
 */
using Newtonsoft.Json;

namespace BriraBex.Command
{
    public class GETEquipmentFamiliesData : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentFamilyID")]
        public int? EquipmentFamilyID { get; set; }

        [JsonProperty(PropertyName = "EquipmentFamilyName")]
        public string EquipmentFamilyName { get; set; }

        public GETEquipmentFamiliesData() { }
    }

    /// <summary>
    /// Holds only the family name, the part of a family that exists without an ID.
    /// </summary>
    public class EquipmentFamilyBase : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentFamilyName")]
        public string EquipmentFamilyName { get; set; }

        public EquipmentFamilyBase() { }
    }

    /// <summary>
    /// Inherits the name, so its JSON carries both EquipmentFamilyID and EquipmentFamilyName.
    /// </summary>
    public class EquipmentFamily : EquipmentFamilyBase
    {
        [JsonProperty(PropertyName = "EquipmentFamilyID")]
        public int? EquipmentFamilyID { get; set; }

        public EquipmentFamily() { }
    }

    /// <summary>
    /// Holds only the family ID, for calls that need the identifier alone.
    /// </summary>
    public class EquipmentFamilyKey : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentFamilyID")]
        public int? EquipmentFamilyID { get; set; }

        public EquipmentFamilyKey() { }
    }
}
