/*
 * Combined equipment request holding EquipmentMBWNR, ManufacturerSN and the editable equipment
 * fields. POSTEquipmentDataReq and PUTEquipmentDataReq each have a constructor that copies their
 * own subset from it.
 */
using Newtonsoft.Json;
using System;

namespace BriraBex.Command
{
    /// <summary>
    /// The POST conversion keeps only ManufacturerSN and EquipmentMBWNR. The PUT conversion keeps
    /// everything except EquipmentMBWNR.
    /// </summary>
    public class POSTorPUTEquipmentDataReq : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentMBWNR")]
        public int? EquipmentMBWNR { get; set; }

        [JsonProperty(PropertyName = "ManufacturerSN")]
        public string ManufacturerSN { get; set; }

        [JsonProperty(PropertyName = "SN")]
        public string SN { get; set; }

        [JsonProperty(PropertyName = "LaborNr")]
        public string LaborNr { get; set; }

        [JsonProperty(PropertyName = "EquipmentModelID")]
        public int? EquipmentModelID { get; set; }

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

        /// <summary>
        /// Public and parameterless, so fields are set after construction and any field not set
        /// stays null.
        /// </summary>
        public POSTorPUTEquipmentDataReq() { }
    }
}
