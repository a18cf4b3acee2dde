/*
 * Builds the JSON body for updating equipment. It holds the editable equipment fields but not
 * EquipmentID or EquipmentMBWNR, nor the model, family and manufacturer names. It can be filled
 * field by field or copied from a fetched GETEquipmentData or from the combined POSTorPUT request.
 */
using Newtonsoft.Json;
using System;

namespace BriraBex.Command
{
    /// <summary>
    /// Of the fields that GETEquipmentData also holds, this type keeps only the ten editable ones.
    /// </summary>
    public class PUTEquipmentDataReq : JsonExtensions
    {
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

        public PUTEquipmentDataReq()
        { }

        /// <summary>
        /// Turns a fetched equipment record into an update body field for field. EquipmentID,
        /// EquipmentMBWNR and the joined model, family and manufacturer names are not carried over,
        /// so changing one field still resends the other nine unchanged.
        /// </summary>
        public PUTEquipmentDataReq(GETEquipmentData data)
        {
            ManufacturerSN = data.ManufacturerSN;
            SN = data.SN;
            LaborNr = data.LaborNr;
            EquipmentModelID = data.EquipmentModelID;
            ParentEquipmentID = data.ParentEquipmentID;
            ClientID = data.ClientID;
            CustomLabel = data.CustomLabel;
            ProductionDate = data.ProductionDate;
            HWVersion = data.HWVersion;
            SWVersion = data.SWVersion;
        }

        /// <summary>
        /// Copies the same ten fields from the combined request and drops its EquipmentMBWNR. A
        /// null argument throws on the first access.
        /// </summary>
        public PUTEquipmentDataReq(POSTorPUTEquipmentDataReq data)
        {
            ManufacturerSN = data.ManufacturerSN;
            SN = data.SN;
            LaborNr = data.LaborNr;
            EquipmentModelID = data.EquipmentModelID;
            ParentEquipmentID = data.ParentEquipmentID;
            ClientID = data.ClientID;
            CustomLabel = data.CustomLabel;
            ProductionDate = data.ProductionDate;
            HWVersion = data.HWVersion;
            SWVersion = data.SWVersion;
        }
    }
}
