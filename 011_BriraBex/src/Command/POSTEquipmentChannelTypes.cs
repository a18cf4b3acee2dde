using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;

namespace BriraBex.Command
{
    /// <summary>
    /// Command to send POST to BriraBex.Core endpoint EquipmentChannelTypes
    /// </summary>
    public class POSTEquipmentChannelTypes : POST
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="apiServer">URL of regarded server</param>
        public POSTEquipmentChannelTypes(string apiServer) : base(apiServer, "api/equipmentchanneltypes") { }

        /// <summary>
        /// Send POST request to API V3.0 of controller EquipmentChannelTypes.
        /// </summary>
        /// <param name="data">POST request most outer data object</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(DataRequest data, ref List<string> errors)
        {
            // Nulls are omitted, then the JSON is populated into a new EquipmentChannelTypeBase to
            // keep only its members. This is outside the try, so exceptions propagate.
            string dataAsJson0 = JsonConvert.SerializeObject(data.EquipmentChannelType, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            EquipmentChannelTypeBase b = new EquipmentChannelTypeBase();
            JsonConvert.PopulateObject(dataAsJson0, b);
            // The second serialization sends only base-type properties, minus nulls.
            string dataAsJson = JsonConvert.SerializeObject(b, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            return Send(dataAsJson, ref errors);
        }

        /// <summary>
        /// Send POST request to API V3.0 of controller EquipmentChannelTypes.
        /// </summary>
        /// <param name="dataAsJson">POST request json for the json content without the Json.IDataWrapper</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(string dataAsJson, ref List<string> errors)
        {
            // Null on failure; callers read errors for the cause.
            DataResponse dataResponse = null;
            IRestResponse httpResp = null;

            try
            {
                httpResp = SendRequest(dataAsJson, ref errors);
                // Null content throws and is caught; empty content gives null and no error.
                dataResponse = JsonConvert.DeserializeObject<DataResponse>(httpResp.Content);
                if (dataResponse != null)
                {
                    // Adds to the caller's list without clearing it.
                    dataResponse.CheckForErrors(ref errors);
                }
            }
            catch (Exception ex)
            {
                // Includes the body when one was received; otherwise a placeholder.
                string content = (httpResp != null && !(string.IsNullOrEmpty(httpResp.Content))) ? httpResp.Content : "[No answer received]";
                // Prefixes the entry with this type and Send so the failing endpoint is
                // identifiable.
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
            POSTEquipmentChannelTypes cmd = new POSTEquipmentChannelTypes(apiServer);
            // Only the name is sent; other fields are null and omitted.
            DataRequest dataRequest = new DataRequest(new EquipmentChannelTypeBase() { EquipmentChannelTypeName = "testFamily" });
            // The response is ignored; outcomes show up only in errors.
            cmd.Send(dataRequest, ref errors);
        }
        /// <summary>
        /// Class to describe the Api V3.0 EquipmentChannelTypes POST request
        /// </summary>
        public class DataRequest : IData
        {
            /// <summary>
            /// Access to useful data
            /// </summary>
            public EquipmentChannelTypeBase EquipmentChannelType { get; set; } = new EquipmentChannelTypeBase();

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            public DataRequest()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            /// <param name="equipmentChannelType">EquipmentChannelType</param>
            public DataRequest(EquipmentChannelTypeBase equipmentChannelType)
            {
                // Keeps the given instance by reference.
                this.EquipmentChannelType = equipmentChannelType;
            }


            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {
                this.EquipmentChannelType = new EquipmentChannelTypeBase()
                {
                    EquipmentChannelTypeName = "testEquipmentChannelType"
                };
            }
        }

        /// <summary>
        /// Class to describe the Api V3.0 EquipmentChannelType POST response
        /// </summary>
        public class DataResponse : DataResponseBase, IData
        {

            /// <summary>
            /// Access to useful data
            /// </summary>
            [JsonProperty(PropertyName = "data")]
            public EquipmentChannelTypeKey[] Data { get; set; }

            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {

                List<EquipmentChannelTypeKey> data = new List<EquipmentChannelTypeKey>();
                data.Add(new EquipmentChannelTypeKey()
                {
                    EquipmentChannelTypeID = 1
                });
                // A single sample key with ID 1.
                this.Data = data.ToArray();
            }
        }
    }
}
