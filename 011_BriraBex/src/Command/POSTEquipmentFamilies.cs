using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;

namespace BriraBex.Command
{
    /// <summary>
    /// Command to send POST to BriraBex.Core endpoint EquipmentFamilies
    /// </summary>
    public class POSTEquipmentFamilies : POST
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="apiServer">URL of regarded server</param>
        public POSTEquipmentFamilies(string apiServer) : base(apiServer, "api/equipmentfamilies") { }

        /// <summary>
        /// Send POST request to API V3.0 of controller EquipmentFamilies.
        /// </summary>
        /// <param name="data">POST request most outer data object</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(DataRequest data, ref List<string> errors)
        {
            // Nulls are omitted, then the JSON is populated into a new EquipmentFamilyBase to
            // restrict it to base members. This is outside the try, so exceptions propagate.
            string dataAsJson0 = JsonConvert.SerializeObject(data.EquipmentFamily, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            EquipmentFamilyBase b = new EquipmentFamilyBase();
            JsonConvert.PopulateObject(dataAsJson0, b);
            // Re-serializing sends only EquipmentFamilyBase properties that are non-null.
            string dataAsJson = JsonConvert.SerializeObject(b, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            return Send(dataAsJson, ref errors);
        }

        /// <summary>
        /// Send POST request to API V3.0 of controller EquipmentFamilies.
        /// </summary>
        /// <param name="dataAsJson">POST request json for the json content without the Json.IDataWrapper</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(string dataAsJson, ref List<string> errors)
        {
            // Null when anything in the try fails; errors holds the reason.
            DataResponse dataResponse = null;
            IRestResponse httpResp = null;

            try
            {
                httpResp = SendRequest(dataAsJson, ref errors);
                // Null content throws and is caught; empty content returns null with no error
                // added.
                dataResponse = JsonConvert.DeserializeObject<DataResponse>(httpResp.Content);
                if (dataResponse != null)
                {
                    // Appends to the caller's list without clearing it.
                    dataResponse.CheckForErrors(ref errors);
                }
            }
            catch (Exception ex)
            {
                // The body appears in the message only if the server answered with content.
                string content = (httpResp != null && !(string.IsNullOrEmpty(httpResp.Content))) ? httpResp.Content : "[No answer received]";
                // Names this type and Send, followed by the exception text and the body.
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
            POSTEquipmentFamilies cmd = new POSTEquipmentFamilies(apiServer);
            // Only the family name is sent; other fields are null and omitted.
            DataRequest dataRequest = new DataRequest(new EquipmentFamilyBase() { EquipmentFamilyName = "testFamily" });
            // The response is ignored; the outcome is visible only in errors.
            cmd.Send(dataRequest, ref errors);
        }
        /// <summary>
        /// Class to describe the Api V3.0 EquipmentFamilies POST request
        /// </summary>
        public class DataRequest : IData
        {
            /// <summary>
            /// Access to useful data
            /// </summary>
            public EquipmentFamilyBase EquipmentFamily { get; set; } = new EquipmentFamilyBase();

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            public DataRequest()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            /// <param name="equipmentFamily">EquipmentFamily</param>
            public DataRequest(EquipmentFamilyBase equipmentFamily)
            {
                // Stores the caller's instance by reference.
                this.EquipmentFamily = equipmentFamily;
            }


            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {
                this.EquipmentFamily = new EquipmentFamilyBase()
                {
                    EquipmentFamilyName = "testFamily"
                };
            }
        }

        /// <summary>
        /// Class to describe the Api V3.0 EquipmentFamily POST response
        /// </summary>
        public class DataResponse : DataResponseBase, IData
        {

            /// <summary>
            /// Access to useful data
            /// </summary>
            [JsonProperty(PropertyName = "data")]
            public EquipmentFamilyKey[] Data { get; set; }

            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {

                List<EquipmentFamilyKey> data = new List<EquipmentFamilyKey>();
                data.Add(new EquipmentFamilyKey()
                {
                    EquipmentFamilyID = 1
                });
                // One sample key with ID 1.
                this.Data = data.ToArray();
            }
        }
    }
}
