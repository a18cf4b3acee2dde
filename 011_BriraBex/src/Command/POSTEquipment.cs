using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;

namespace BriraBex.Command
{
    /// <summary>
    /// Command to send POST to BriraBex.Core endpoint Equipment
    /// </summary>
    public class POSTEquipment : POST
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="apiServer">URL of regarded server</param>
        public POSTEquipment(string apiServer) : base(apiServer, "api/equipment") { }

        /// <summary>
        /// Send POST request to API V3.0 of controller Equipment.
        /// </summary>
        /// <param name="data">POST request most outer data object</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(DataRequest data, ref List<string> errors)
        {
            // Sent as-is with nulls omitted, without projection onto a base type; this is outside
            // the try, so exceptions reach the caller.
            string dataAsJson0 = JsonConvert.SerializeObject(data.Equipment, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            return Send(dataAsJson0, ref errors);
        }

        /// <summary>
        /// Send POST request to API V3.0 of controller Equipment.
        /// </summary>
        /// <param name="dataAsJson">POST request json for the json content without the Json.IDataWrapper</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(string dataAsJson, ref List<string> errors)
        {
            // Null on failure; errors then explains why.
            DataResponse dataResponse = null;
            IRestResponse httpResp = null;

            try
            {
                httpResp = SendRequest(dataAsJson, ref errors);
                // Null content throws and is caught; empty content gives null and no error entry.
                dataResponse = JsonConvert.DeserializeObject<DataResponse>(httpResp.Content);
                if (dataResponse != null)
                {
                    // Adds to the caller's list; earlier entries remain.
                    dataResponse.CheckForErrors(ref errors);
                }
            }
            catch (Exception ex)
            {
                // Uses the body when present; otherwise a placeholder shows that nothing came
                // back.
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
            POSTEquipment cmd = new POSTEquipment(apiServer);
            // Only the serial "debug" is sent; the null second value is omitted.
            DataRequest dataRequest = new DataRequest(new POSTEquipmentDataReq("debug", null));
            // The return value is discarded; check errors.
            cmd.Send(dataRequest, ref errors);
        }
        /// <summary>
        /// Class to describe the Api V3.0 Equipment POST request
        /// </summary>
        public class DataRequest : IData
        {
            /// <summary>
            /// Access to useful data
            /// </summary>
            public POSTEquipmentDataReq Equipment { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            public DataRequest()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            /// <param name="equipment">Equipment</param>
            public DataRequest(POSTEquipmentDataReq equipment)
            {
                Equipment = equipment;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            /// <param name="equipment">Equipment</param>
            public DataRequest(POSTorPUTEquipmentDataReq equipment)
            {
                // Copies only the two listed values; anything else on the POSTorPUT object is
                // dropped. A null argument throws.
                Equipment = new POSTEquipmentDataReq(equipment.ManufacturerSN, equipment.EquipmentMBWNR);
            }


            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {
                // A fixed sample serial with no second value, so only the serial is serialized.
                Equipment = new POSTEquipmentDataReq("09-0724", null);
            }
        }

        /// <summary>
        /// Class to describe the Api V3.0 Equipment POST response
        /// </summary>
        public class DataResponse : DataResponseBase, IData
        {

            /// <summary>
            /// Access to useful data
            /// </summary>
            [JsonProperty(PropertyName = "data")]
            public EquipmentKey[] Data { get; set; }

            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {

                List<EquipmentKey> data = new List<EquipmentKey>();
                data.Add(new EquipmentKey()
                {
                    EquipmentID = 1
                });
                this.Data = data.ToArray();
                // Errors is filled as well so the dummy reply covers the error-reporting path.
                List<Error> errors = new List<Error>()
                {
                    new Error()
                    {
                        Detail = "detail",
                        ErrorMessage = "errormessage"
                    }
                };
                this.Errors = errors.ToArray();
            }
        }
    }
}
