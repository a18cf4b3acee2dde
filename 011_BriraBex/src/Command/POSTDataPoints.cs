using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;

namespace BriraBex.Command
{
    /// <summary>
    /// Command to send POST to BriraBex.Core endpoint DataPoints
    /// </summary>
    public class POSTDataPoints : POST
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="apiServer">URL of regarded server</param>
        public POSTDataPoints(string apiServer) : base(apiServer, "api/dataPoint") { }

        /// <summary>
        /// Send POST request to API V3.0 of controller DataPoints.
        /// </summary>
        /// <param name="data">POST request most outer data object</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(DataRequest data, ref List<string> errors)
        {
            // Serialize with nulls omitted, then populate a fresh DataPointBase from that JSON.
            // Only members DataPointBase declares are filled, and unset members stay at their
            // defaults. This is not wrapped in the try below, so an exception here reaches the
            // caller instead of the errors list.
            string dataAsJson0 = JsonConvert.SerializeObject(data.DataPoints, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            DataPointBase b = new DataPointBase();
            JsonConvert.PopulateObject(dataAsJson0, b);
            // Re-serializing the base copy strips any extra properties a derived instance carried.
            // For example, a GET result passed in keeps only the DataPointBase fields. Nulls are
            // omitted again.
            string dataAsJson = JsonConvert.SerializeObject(b, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            return Send(dataAsJson, ref errors);
        }

        /// <summary>
        /// Send POST request to API V3.0 of controller DataPoints.
        /// </summary>
        /// <param name="dataAsJson">POST request json for the json content without the Json.IDataWrapper</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>POST response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(string dataAsJson, ref List<string> errors)
        {
            // Stays null on any failure, so callers must check the result before use and read
            // errors for the cause.
            DataResponse dataResponse = null;
            // Kept outside the try so the catch can report whatever response content arrived
            // before the failure.
            IRestResponse httpResp = null;

            try
            {
                httpResp = SendRequest(dataAsJson, ref errors);
                // Null content throws and is caught below. Empty content deserializes to null and
                // returns without adding an error.
                dataResponse = JsonConvert.DeserializeObject<DataResponse>(httpResp.Content);
                if (dataResponse != null)
                {
                    // Appends to the caller's list; items already in the list are kept.
                    dataResponse.CheckForErrors(ref errors);
                }
            }
            catch (Exception ex)
            {
                // The content is echoed only when the server actually answered; otherwise a fixed
                // placeholder marks that nothing came back.
                string content = (httpResp != null && !(string.IsNullOrEmpty(httpResp.Content))) ? httpResp.Content : "[No answer received]";
                // Produces "Namespace.Type.Send(): message/ Content: body". Inside the catch,
                // GetCurrentMethod resolves to this Send.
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
            POSTDataPoints cmd = new POSTDataPoints(apiServer);
            // RawValue 0 is the only field set; every other field is null and therefore omitted
            // from the JSON.
            DataRequest dataRequest = new DataRequest(new DataPointBase() { RawValue = 0 });
            // The response is discarded; the test outcome is visible only through errors.
            cmd.Send(dataRequest, ref errors);
        }
        /// <summary>
        /// Class to describe the Api V3.0 DataPoints POST request
        /// </summary>
        public class DataRequest : IData
        {
            /// <summary>
            /// Access to useful data
            /// </summary>
            public DataPointBase DataPoints { get; set; } = new DataPointBase();

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            public DataRequest()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DataRequest"/> class.
            /// </summary>
            /// <param name="dataPoint">DataPoint with data</param>
            public DataRequest(DataPointBase dataPoint)
            {
                // Stores the reference, not a copy, so later edits to dataPoint change what Send
                // posts.
                this.DataPoints = dataPoint;
            }

            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {
                // DateTime.Parse turns the trailing "Z" into local time with Kind Local, so the
                // serialized value depends on the machine's time zone.
                this.DataPoints = new DataPointBase()
                {
                    EquipmentChannelID = 11,
                    EquipmentChannelCoefID = 5,
                    CalibrationPointID = null,
                    RefChannelDataPointEquipmentChannelID = null,
                    Timestamp = DateTime.Parse("2020-09-20T00:00:00.000Z"),   // 5
                    RawValue = 110,
                    Value = 25,
                    Deviation = 0.12,
                    Uncertainty = 0.05,
                    UseValue = null,
                    UseValueForFit = null,   // 10
                    UseValueForMonitoring = null,
                    EquipmentChannelName = "Temperature"
                };
            }
        }

        /// <summary>
        /// Class to describe the Api V3.0 DataPoint POST response
        /// </summary>
        public class DataResponse : DataResponseBase, IData
        {

            /// <summary>
            /// Access to useful data
            /// </summary>
            [JsonProperty(PropertyName = "data")]
            public DataPointKey[] Data { get; set; }

            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {

                List<DataPointKey> data = new List<DataPointKey>();
                data.Add(new DataPointKey()
                {
                    DataPointID = 1
                });
                this.Data = data.ToArray();
            }
        }
    }
}
