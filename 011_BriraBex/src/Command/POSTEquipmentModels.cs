using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;

namespace BriraBex.Command
{
    /// <summary>
    /// Command to send POST to BriraBex.Core endpoint EquipmentModels
    /// </summary>
    public class POSTEquipmentModels : POST
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="apiServer">URL of regarded server</param>
        public POSTEquipmentModels(string apiServer) : base(apiServer, "api/equipmentmodels") { }

        /// <summary>
        /// Send POST request to API V3.0 of controller EquipmentModels.
        /// </summary>
        /// <param name="data">POST request most outer data object</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(DataRequest data, ref List<string> errors)
        {
            // Serialize with nulls omitted, then populate a new EquipmentModelBase so only its
            // declared members survive. This is outside the try, so exceptions reach the caller.
            string dataAsJson0 = JsonConvert.SerializeObject(data.EquipmentModel, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            EquipmentModelBase b = new EquipmentModelBase();
            JsonConvert.PopulateObject(dataAsJson0, b);
            // Re-serializing drops extra members of a derived instance, and unset fields stay
            // absent because nulls are ignored.
            string dataAsJson = JsonConvert.SerializeObject(b, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            return Send(dataAsJson, ref errors);
        }

        /// <summary>
        /// Send POST request to API V3.0 of controller EquipmentModels.
        /// </summary>
        /// <param name="dataAsJson">POST request json for the json content without the Json.IDataWrapper</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(string dataAsJson, ref List<string> errors)
        {
            // Null when the request or parsing fails; errors then explains why.
            DataResponse dataResponse = null;
            IRestResponse httpResp = null;

            try
            {
                httpResp = SendRequest(dataAsJson, ref errors);
                // Null content throws and is caught; empty content returns null with nothing added
                // to errors.
                dataResponse = JsonConvert.DeserializeObject<DataResponse>(httpResp.Content);
                if (dataResponse != null)
                {
                    // Appends to the caller's list; prior entries stay.
                    dataResponse.CheckForErrors(ref errors);
                }
            }
            catch (Exception ex)
            {
                // The body is echoed only if present; otherwise a placeholder shows that no answer
                // came.
                string content = (httpResp != null && !(string.IsNullOrEmpty(httpResp.Content))) ? httpResp.Content : "[No answer received]";
                // Format: "Type.Send(): message/ Content: body".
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
            POSTEquipmentModels cmd = new POSTEquipmentModels(apiServer);
            // Only the name is set, so every other field is omitted from the JSON.
            DataRequest dataRequest = new DataRequest(new EquipmentModelBase() { EquipmentModelName = "testFamily" });
            // The result is discarded; the test reports only through errors.
            cmd.Send(dataRequest, ref errors);
        }
        /// <summary>
        /// Class to describe the Api V3.0 EquipmentModels POST request
        /// </summary>
        public class DataRequest : IData
        {
            /// <summary>
            /// Access to useful data
            /// </summary>
            public EquipmentModelBase EquipmentModel { get; set; } = new EquipmentModelBase();

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            public DataRequest()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            /// <param name="equipmentModel">EquipmentModel</param>
            public DataRequest(EquipmentModelBase equipmentModel)
            {
                // The reference is stored, so later changes to the model alter what is sent.
                this.EquipmentModel = equipmentModel;
            }


            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {
                this.EquipmentModel = new EquipmentModelBase()
                {
                    EquipmentModelName = "testEquipmentModel"
                };
            }
        }

        /// <summary>
        /// Class to describe the Api V3.0 EquipmentModel POST response
        /// </summary>
        public class DataResponse : DataResponseBase, IData
        {

            /// <summary>
            /// Access to useful data
            /// </summary>
            [JsonProperty(PropertyName = "data")]
            public EquipmentModelKey[] Data { get; set; }

            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {

                List<EquipmentModelKey> data = new List<EquipmentModelKey>();
                data.Add(new EquipmentModelKey()
                {
                    EquipmentModelID = 1
                });
                // One key with ID 1 as a sample response.
                this.Data = data.ToArray();
            }
        }
    }
}
