/*
 * Describes the JSON shapes for equipment models. The full record links to a family and a
 * manufacturer by ID and also holds both of their names. EquipmentModelBase holds everything
 * except the model ID, EquipmentModel adds the ID on top of the base, and EquipmentModelKey holds
 * only the ID.
 */
using Newtonsoft.Json;

namespace BriraBex.Command
{
    /// <summary>
    /// Carries the same six fields as EquipmentModel, but as a standalone type and not through
    /// inheritance.
    /// </summary>
    public class GETEquipmentModelsData : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentModelID")]
        public int? EquipmentModelID { get; set; }

        [JsonProperty(PropertyName = "EquipmentModelName")]
        public string EquipmentModelName { get; set; }

        [JsonProperty(PropertyName = "EquipmentFamilyID")]
        public int? EquipmentFamilyID { get; set; }

        [JsonProperty(PropertyName = "ManufacturerID")]
        public int? ManufacturerID { get; set; }

        [JsonProperty(PropertyName = "ManufacturerName")]
        public string ManufacturerName { get; set; }

        [JsonProperty(PropertyName = "EquipmentFamilyName")]
        public string EquipmentFamilyName { get; set; }

        public GETEquipmentModelsData() { }
    }

    /// <summary>
    /// Holds every model field except EquipmentModelID, so the model is described without an
    /// identifier.
    /// </summary>
    public class EquipmentModelBase : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentModelName")]
        public string EquipmentModelName { get; set; }

        [JsonProperty(PropertyName = "EquipmentFamilyID")]
        public int? EquipmentFamilyID { get; set; }

        [JsonProperty(PropertyName = "ManufacturerID")]
        public int? ManufacturerID { get; set; }

        [JsonProperty(PropertyName = "ManufacturerName")]
        public string ManufacturerName { get; set; }

        [JsonProperty(PropertyName = "EquipmentFamilyName")]
        public string EquipmentFamilyName { get; set; }

        public EquipmentModelBase() { }
    }

    /// <summary>
    /// Inherits all base fields, so its JSON carries the full model including EquipmentModelID.
    /// </summary>
    public class EquipmentModel : EquipmentModelBase
    {
        [JsonProperty(PropertyName = "EquipmentModelID")]
        public int? EquipmentModelID { get; set; }

        public EquipmentModel() { }
    }

    /// <summary>
    /// Holds only the model ID, for calls that need the identifier alone.
    /// </summary>
    public class EquipmentModelKey : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentModelID")]
        public int? EquipmentModelID { get; set; }

        public EquipmentModelKey() { }
    }
}
