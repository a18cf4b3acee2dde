using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;

namespace BriraBex.Command
{
    /// <summary>
    /// Command to send POST to BriraBex.Core endpoint EquipmentChannels
    /// </summary>
    public class POSTEquipmentChannels : POST
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="apiServer">URL of regarded server</param>
        public POSTEquipmentChannels(string apiServer) : base(apiServer, "api/equipmentchannels") { }

        /// <summary>
        /// Send POST request to API V3.0 of controller EquipmentChannels.
        /// </summary>
        /// <param name="data">POST request most outer data object</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(DataRequest data, ref List<string> errors)
        {
            // Unlike the projecting variants, this posts the request object as-is with nulls
            // omitted. Every non-null public member is sent. This is outside the try, so
            // exceptions go to the caller.
            string dataAsJson0 = JsonConvert.SerializeObject(data.EquipmentChannels, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            return Send(dataAsJson0, ref errors);
        }

        /// <summary>
        /// Send POST request to API V3.0 of controller EquipmentChannels.
        /// </summary>
        /// <param name="dataAsJson">POST request json for the json content without the Json.IDataWrapper</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(string dataAsJson, ref List<string> errors)
        {
            // Stays null on any failure; callers check it and read errors for the cause.
            DataResponse dataResponse = null;
            IRestResponse httpResp = null;

            try
            {
                httpResp = SendRequest(dataAsJson, ref errors);
                // Null content throws and is caught below; empty content yields null and no error.
                dataResponse = JsonConvert.DeserializeObject<DataResponse>(httpResp.Content);
                if (dataResponse != null)
                {
                    // Appends to the caller's list and keeps earlier entries.
                    dataResponse.CheckForErrors(ref errors);
                }
            }
            catch (Exception ex)
            {
                // The placeholder is used when no response object or no body exists, such as when
                // SendRequest threw.
                string content = (httpResp != null && !(string.IsNullOrEmpty(httpResp.Content))) ? httpResp.Content : "[No answer received]";
                // Prefixes the message with the declaring type and "Send" so the entry shows which
                // endpoint failed.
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
            POSTEquipmentChannels cmd = new POSTEquipmentChannels(apiServer);
            // Only the name "debug" is set; the two null IDs are omitted from the JSON.
            DataRequest dataRequest = new DataRequest(new POSTEquipmentChannelsDataReq("debug", null, null));
            // The result is ignored; failures appear only in errors.
            cmd.Send(dataRequest, ref errors);
        }
        /// <summary>
        /// Class to describe the Api V3.0 EquipmentChannels POST request
        /// </summary>
        public class DataRequest : IData
        {
            /// <summary>
            /// Access to useful data
            /// </summary>
            public POSTEquipmentChannelsDataReq EquipmentChannels { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            public DataRequest()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            /// <param name="data">EquipmentChannel</param>
            public DataRequest(POSTEquipmentChannelsDataReq data)
            {
                EquipmentChannels = data;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            /// <param name="data">EquipmentChannel</param>
            public DataRequest(POSTorPUTEquipmentChannelsDataReq data)
            {
                // Copies just name, type ID and equipment ID; any other member of the POSTorPUT
                // object is not sent. A null data argument throws here.
                EquipmentChannels = new POSTEquipmentChannelsDataReq(data.EquipmentChannelName, data.EquipmentChannelTypeID, data.EquipmentID);
            }


            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {
                // Name, channel type ID 1 and equipment ID 66 form a fixed sample record.
                EquipmentChannels = new POSTEquipmentChannelsDataReq("Ohms (low)", 1, 66);
            }
        }

        /// <summary>
        /// Class to describe the Api V3.0 EquipmentChannel POST response
        /// </summary>
        public class DataResponse : DataResponseBase, IData
        {

            /// <summary>
            /// Access to useful data
            /// </summary>
            [JsonProperty(PropertyName = "data")]
            public EquipmentChannelsKey[] Data { get; set; }

            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {

                List<EquipmentChannelsKey> data = new List<EquipmentChannelsKey>();
                data.Add(new EquipmentChannelsKey()
                {
                    EquipmentChannelID = 66
                });
                this.Data = data.ToArray();
                // Also fills Errors so the dummy response exercises the error path, not just the
                // data path.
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
