/*
 * Describes the JSON shape of an equipment record and a key holding only its ID. Beside its own
 * fields, such as the serial numbers, the parent equipment and the versions, the record also
 * carries the model name, the family ID and name, and the manufacturer name. That lets a single
 * reply describe the equipment without separate model, family or manufacturer lookups.
 */
using Newtonsoft.Json;
using System;

namespace BriraBex.Command
{
    public class GETEquipmentData : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentID")]
        public int? EquipmentID { get; set; }

        [JsonProperty(PropertyName = "ManufacturerSN")]
        public string ManufacturerSN { get; set; }

        [JsonProperty(PropertyName = "SN")]
        public string SN { get; set; }

        [JsonProperty(PropertyName = "LaborNr")]
        public string LaborNr { get; set; }

        [JsonProperty(PropertyName = "EquipmentModelID")]
        public int? EquipmentModelID { get; set; }

        /// <summary>
        /// ParentEquipmentID refers to another equipment record by its EquipmentID, and a null
        /// value leaves the link unset.
        /// </summary>
        [JsonProperty(PropertyName = "ParentEquipmentID")]
        public int? ParentEquipmentID { get; set; }

        [JsonProperty(PropertyName = "ClientID")]
        public int? ClientID { get; set; }

        [JsonProperty(PropertyName = "CustomLabel")]
        public string CustomLabel { get; set; }

        [JsonProperty(PropertyName = "ProductionDate")]
        public DateTime? ProductionDate { get; set; }

        [JsonProperty(PropertyName = "HWVersion")]
        public string HWVersion { get; set; }

        [JsonProperty(PropertyName = "SWVersion")]
        public string SWVersion { get; set; }

        [JsonProperty(PropertyName = "EquipmentMBWNR")]
        public int? EquipmentMBWNR { get; set; }

        /// <summary>
        /// These four fields are the same values the model and family records hold.
        /// PUTEquipmentDataReq's copy from this type leaves them, the ID and EquipmentMBWNR out.
        /// </summary>
        [JsonProperty(PropertyName = "EquipmentModelName")]
        public string EquipmentModelName { get; set; }

        [JsonProperty(PropertyName = "EquipmentFamilyID")]
        public int? EquipmentFamilyID { get; set; }

        [JsonProperty(PropertyName = "EquipmentFamilyName")]
        public string EquipmentFamilyName { get; set; }

        [JsonProperty(PropertyName = "ManufacturerName")]
        public string ManufacturerName { get; set; }

        public GETEquipmentData()
        { }

        /// <summary>
        /// Sets only ManufacturerSN and leaves every other field null.
        /// </summary>
        public GETEquipmentData(string manufacturerSN)
        {
            ManufacturerSN = manufacturerSN;
        }
    }

    /// <summary>
    /// Holds only EquipmentID, for calls that need the identifier without the full record.
    /// </summary>
    public class EquipmentKey : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentID")]
        public int? EquipmentID { get; set; }

        public EquipmentKey() { }
    }
}
