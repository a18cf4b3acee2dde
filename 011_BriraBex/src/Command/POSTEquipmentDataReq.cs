/*
 * Builds the JSON body for creating equipment, holding only ManufacturerSN and EquipmentMBWNR.
 * Instances come from the two-argument constructor or from a POSTorPUTEquipmentDataReq.
 */
using Newtonsoft.Json;

namespace BriraBex.Command
{
    public class POSTEquipmentDataReq : JsonExtensions
    {
        [JsonProperty(PropertyName = "ManufacturerSN")]
        public string ManufacturerSN { get; set; }

        [JsonProperty(PropertyName = "EquipmentMBWNR")]
        public int? EquipmentMBWNR { get; set; }

        /// <summary>
        /// Private, so callers cannot create an instance without going through a constructor that
        /// sets ManufacturerSN.
        /// </summary>
        private POSTEquipmentDataReq() { }

        public POSTEquipmentDataReq(string manufacturerSN, int? equipmentMBWNR = null)
        {
            ManufacturerSN = manufacturerSN;
            EquipmentMBWNR = equipmentMBWNR;
        }

        /// <summary>
        /// Keeps only ManufacturerSN and EquipmentMBWNR from the combined request and drops its
        /// other fields, such as SN, LaborNr and the versions.
        /// </summary>
        public POSTEquipmentDataReq(POSTorPUTEquipmentDataReq data)
        {
            ManufacturerSN = data.ManufacturerSN;
            EquipmentMBWNR = data.EquipmentMBWNR;
        }
    }
}
