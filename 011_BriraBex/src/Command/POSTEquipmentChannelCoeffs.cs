using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;

namespace BriraBex.Command
{
    /// <summary>
    /// Command to send POST to BriraBex.Core endpoint EquipmentChannelCoeffs
    /// </summary>
    public class POSTEquipmentChannelCoeffs : POST
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="apiServer">URL of regarded server</param>
        public POSTEquipmentChannelCoeffs(string apiServer) : base(apiServer, "api/equipmentchannelcoeffs") { }

        /// <summary>
        /// Send POST request to API V3.0 of controller EquipmentChannelCoeffs.
        /// </summary>
        /// <param name="data">POST request most outer data object</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(DataRequest data, ref List<string> errors)
        {
            // Posted as-is with nulls omitted, without projection onto a base type; this is
            // outside the try, so exceptions reach the caller.
            string dataAsJson0 = JsonConvert.SerializeObject(data.EquipmentChannelCoeffs, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            return Send(dataAsJson0, ref errors);
        }

        /// <summary>
        /// Send POST request to API V3.0 of controller EquipmentChannelCoeffs.
        /// </summary>
        /// <param name="dataAsJson">POST request json for the json content without the Json.IDataWrapper</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(string dataAsJson, ref List<string> errors)
        {
            // Remains null when sending or parsing fails; errors then holds the reason.
            DataResponse dataResponse = null;
            IRestResponse httpResp = null;

            try
            {
                httpResp = SendRequest(dataAsJson, ref errors);
                // Null content throws and is caught; empty content gives null without an error
                // entry.
                dataResponse = JsonConvert.DeserializeObject<DataResponse>(httpResp.Content);
                if (dataResponse != null)
                {
                    // Adds to the caller's list without clearing it.
                    dataResponse.CheckForErrors(ref errors);
                }
            }
            catch (Exception ex)
            {
                // The body is included only if one arrived; otherwise a placeholder marks the
                // missing answer.
                string content = (httpResp != null && !(string.IsNullOrEmpty(httpResp.Content))) ? httpResp.Content : "[No answer received]";
                // The entry names this type and Send, then the exception text and the body.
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
            POSTEquipmentChannelCoeffs cmd = new POSTEquipmentChannelCoeffs(apiServer);
            // Only the name "debug" is sent; the eight null arguments are dropped by
            // NullValueHandling.Ignore.
            DataRequest dataRequest = new DataRequest(new POSTEquipmentChannelCoeffsDataReq("debug", null, null, null, null, null, null, null, null));
            // The return value is ignored; check errors for the outcome.
            cmd.Send(dataRequest, ref errors);
        }
        /// <summary>
        /// Class to describe the Api V3.0 EquipmentChannelCoeffs POST request
        /// </summary>
        public class DataRequest : IData
        {
            /// <summary>
            /// Access to useful data
            /// </summary>
            public POSTEquipmentChannelCoeffsDataReq EquipmentChannelCoeffs { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            public DataRequest()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            /// <param name="data">EquipmentChannelCoeff</param>
            public DataRequest(POSTEquipmentChannelCoeffsDataReq data)
            {
                EquipmentChannelCoeffs = data;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            /// <param name="data">EquipmentChannelCoeff</param>
            public DataRequest(POSTorPUTEquipmentChannelCoeffsDataReq data)
            {
                // Copies name, channel ID, timestamp and the six coefficients in this fixed order.
                // A null argument throws.
                EquipmentChannelCoeffs = new POSTEquipmentChannelCoeffsDataReq(data.EquipmentChannelCoefName, data.EquipmentChannelID, data.Timestamp, data.Coef1, data.Coef2, data.Coef3, data.Coef4, data.Coef5, data.Coef6);
            }


            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {
                // The null name is omitted from the JSON. "Z" makes DateTime.Parse return local
                // time, so the sent timestamp depends on the time zone.
                EquipmentChannelCoeffs = new POSTEquipmentChannelCoeffsDataReq(null, 7, DateTime.Parse("2020-09-16T22:21:09.000Z"), 111, 222, 333, 444, 555, 666);
            }
        }

        /// <summary>
        /// Class to describe the Api V3.0 EquipmentChannelCoeff POST response
        /// </summary>
        public class DataResponse : DataResponseBase, IData
        {

            /// <summary>
            /// Access to useful data
            /// </summary>
            [JsonProperty(PropertyName = "data")]
            public EquipmentChannelCoeffsKey[] Data { get; set; }

            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {

                List<EquipmentChannelCoeffsKey> data = new List<EquipmentChannelCoeffsKey>();
                data.Add(new EquipmentChannelCoeffsKey()
                {
                    EquipmentChannelCoefID = 1
                });
                // One key with ID 1 acts as a sample server reply.
                this.Data = data.ToArray();
            }
        }
    }
}
