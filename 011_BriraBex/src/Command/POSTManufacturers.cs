using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;

namespace BriraBex.Command
{
    /// <summary>
    /// Command to send POST to BriraBex.Core endpoint Manufacturers
    /// </summary>
    public class POSTManufacturers : POST
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="apiServer">URL of regarded server</param>
        public POSTManufacturers(string apiServer) : base(apiServer, "api/manufacturers") { }

        /// <summary>
        /// Send POST request to API V3.0 of controller Manufacturers.
        /// </summary>
        /// <param name="data">POST request most outer data object</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(DataRequest data, ref List<string> errors)
        {
            // Nulls are omitted and the result is populated into a new ManufacturerBase so only
            // its declared members are posted. This is outside the try, so exceptions reach the
            // caller.
            string dataAsJson0 = JsonConvert.SerializeObject(data.Manufacturer, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            ManufacturerBase b = new ManufacturerBase();
            JsonConvert.PopulateObject(dataAsJson0, b);
            // Re-serializing the base copy discards members of derived instances; nulls stay
            // omitted.
            string dataAsJson = JsonConvert.SerializeObject(b, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            return Send(dataAsJson, ref errors);
        }

        /// <summary>
        /// Send POST request to API V3.0 of controller Manufacturers.
        /// </summary>
        /// <param name="dataAsJson">POST request json for the json content without the Json.IDataWrapper</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(string dataAsJson, ref List<string> errors)
        {
            // Null whenever sending or parsing fails; errors holds the reason.
            DataResponse dataResponse = null;
            IRestResponse httpResp = null;

            try
            {
                httpResp = SendRequest(dataAsJson, ref errors);
                // Null content throws and is caught; empty content yields null silently.
                dataResponse = JsonConvert.DeserializeObject<DataResponse>(httpResp.Content);
                if (dataResponse != null)
                {
                    // Appends to the caller's list; existing entries are kept.
                    dataResponse.CheckForErrors(ref errors);
                }
            }
            catch (Exception ex)
            {
                // Echoes the body if any; otherwise a placeholder marks that no answer was
                // received.
                string content = (httpResp != null && !(string.IsNullOrEmpty(httpResp.Content))) ? httpResp.Content : "[No answer received]";
                // Entry format: "Type.Send(): message/ Content: body".
                errors.Add(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): " + ex.Message + "/ Content: " + content);
            }

            return dataResponse;
        }


        /// <summary>
        /// Method to do a basic test of Send
        /// </summary>
        /// <param name="apiServer">URL to tested server (can be null)</param>
        /// <param name="errors">List of errors</param>
        public static void DoTest(string apiServer, ref List<string> errors)
        {
            POSTManufacturers cmd = new POSTManufacturers(apiServer);
            // Only the name is set; null fields are left out of the JSON.
            DataRequest dataRequest = new DataRequest(new ManufacturerBase() { ManufacturerName = "testFamily" });
            // The result is discarded; success or failure shows only in errors.
            cmd.Send(dataRequest, ref errors);
        }
        /// <summary>
        /// Class to describe the Api V3.0 Manufacturers POST request
        /// </summary>
        public class DataRequest : IData
        {
            /// <summary>
            /// Access to useful data
            /// </summary>
            public ManufacturerBase Manufacturer { get; set; } = new ManufacturerBase();

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            public DataRequest()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            /// <param name="manufacturer">Manufacturer</param>
            public DataRequest(ManufacturerBase manufacturer)
            {
                // The reference is stored, not copied.
                this.Manufacturer = manufacturer;
            }


            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {
                this.Manufacturer = new ManufacturerBase()
                {
                    ManufacturerName = "testManufacturer"
                };
            }
        }

        /// <summary>
        /// Class to describe the Api V3.0 Manufacturer POST response
        /// </summary>
        public class DataResponse : DataResponseBase, IData
        {

            /// <summary>
            /// Access to useful data
            /// </summary>
            [JsonProperty(PropertyName = "data")]
            public ManufacturerKey[] Data { get; set; }

            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {

                List<ManufacturerKey> data = new List<ManufacturerKey>();
                data.Add(new ManufacturerKey()
                {
                    ManufacturerID = 1
                });
                // A single sample key with ID 1.
                this.Data = data.ToArray();
            }
        }
    }
}
