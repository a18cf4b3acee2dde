/*
 * Describes the JSON shapes for manufacturers. There is a full record, a base that holds only the
 * name, a subclass that adds the ID, and a key that holds only the ID.
 */
using Newtonsoft.Json;

namespace BriraBex.Command
{
    public class GETManufacturersData : JsonExtensions
    {
        [JsonProperty(PropertyName = "ManufacturerID")]
        public int? ManufacturerID { get; set; }

        [JsonProperty(PropertyName = "ManufacturerName")]
        public string ManufacturerName { get; set; }

        public GETManufacturersData() { }
    }

    /// <summary>
    /// Holds only the manufacturer name, the part of a manufacturer that exists without an ID.
    /// </summary>
    public class ManufacturerBase : JsonExtensions
    {
        [JsonProperty(PropertyName = "ManufacturerName")]
        public string ManufacturerName { get; set; }

        public ManufacturerBase() { }
    }

    /// <summary>
    /// Inherits the name, so its JSON carries both ManufacturerID and ManufacturerName.
    /// </summary>
    public class Manufacturer : ManufacturerBase
    {
        [JsonProperty(PropertyName = "ManufacturerID")]
        public int? ManufacturerID { get; set; }

        public Manufacturer() { }
    }

    /// <summary>
    /// Holds only ManufacturerID, for calls that need the identifier alone.
    /// </summary>
    public class ManufacturerKey : JsonExtensions
    {
        [JsonProperty(PropertyName = "ManufacturerID")]
        public int? ManufacturerID { get; set; }

        public ManufacturerKey() { }
    }
}
