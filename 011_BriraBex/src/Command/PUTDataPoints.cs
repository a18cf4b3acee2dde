using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;

namespace BriraBex.Command
{
    /// <summary>
    /// Command to send PUT to BriraBex.Core endpoint DataPoints
    /// </summary>
    public class PUTDataPoints : PUT
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="apiServer">URL of regarded server</param>
        public PUTDataPoints(string apiServer) : base(apiServer, "api/datapoints") { }

        /// <summary>
        /// Send PUT request to API V3.0 of controller DataPoints.
        /// </summary>
        /// <param name="data">PUT request most outer data object</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>PUT response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(int? id, DataRequest data, ref List<string> errors)
        {
            // Nulls are omitted, then the JSON is populated into a new DataPointBase so only base
            // members are sent. This matters when a GET result carrying extra fields is passed, as
            // DoTest does. It is outside the try.
            string dataAsJson0 = JsonConvert.SerializeObject(data.DataPoints, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            DataPointBase b = new DataPointBase();
            JsonConvert.PopulateObject(dataAsJson0, b);
            string dataAsJson = JsonConvert.SerializeObject(b, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            // The id travels separately from the body; a null id is passed through unchanged.
            return Send(id, dataAsJson, ref errors);
        }

        /// <summary>
        /// Send PUT request to API V3.0 of controller DataPoints.
        /// </summary>
        /// <param name="dataAsJson">PUT request json for the json content without the Json.IDataWrapper</param>
        /// <param name="errors">List holding error messages of API usage. Added with errors during usage of method only.</param>
        /// <returns>PUT response object of Api_V3 representing a DataResponse</returns>
        public DataResponse Send(int? id, string dataAsJson, ref List<string> errors)
        {
            // Null when the request or parsing fails; errors holds the reason.
            DataResponse dataResponse = null;
            IRestResponse httpResp = null;

            try
            {
                httpResp = SendRequest(id, dataAsJson, ref errors);
                // Null content throws and is caught; empty content returns null with no error.
                dataResponse = JsonConvert.DeserializeObject<DataResponse>(httpResp.Content);
                if (dataResponse != null)
                {
                    // Appends to the caller's list; prior entries stay.
                    dataResponse.CheckForErrors(ref errors);
                }
            }
            catch (Exception ex)
            {
                // The body is echoed only if one was received; otherwise a placeholder.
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
            int testID = 2;     // id of PUT item to work at
            GETDataPoints getPoints = new GETDataPoints(apiServer);
            DataPoint filter = new DataPoint() { DataPointID = testID };
            string GETfilter = filter.ToExactFilter();
            GETDataPoints.DataResponse dataResponsePDFGET = getPoints.Send(GETfilter, ref errors);
            // Proceeds only on exactly one match, so zero or multiple hits skip the update
            // silently.
            if (dataResponsePDFGET != null && dataResponsePDFGET.Data.Length == 1)
            {
                if (dataResponsePDFGET.Data[0].DataPointID != null)
                {
                    PUTDataPoints cmd = new PUTDataPoints(apiServer);
                    var data = dataResponsePDFGET.Data[0];
                    // The value changes on every run: null becomes 0, and 5 becomes 6.1. This
                    // makes the PUT observably alter the record.
                    data.RawValue = data.RawValue == null ? 0 : (data.RawValue + 1.1);
                    // The GET record is sent as-is and reduced to DataPointBase members by Send.
                    DataRequest dataRequest = new DataRequest() { DataPoints = data };
                    // The id is taken from the fetched record, which was checked non-null above.
                    cmd.Send(data.DataPointID, dataRequest, ref errors);

                }
            }
        }


        /// <summary>
        /// Class to describe the Api V3.0 DataPoints PUT request
        /// </summary>
        public class DataRequest : IData
        {
            /// <summary>
            /// Access to useful data
            /// </summary>
            public DataPointBase DataPoints { get; set; }

            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {
                // DateTime.Parse turns "Z" into local time, so the sent timestamp depends on the
                // time zone.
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
        /// Class to describe the Api V3.0 DataPoint PUT response
        /// </summary>
        public class DataResponse : DataResponseBase, IData
        {

            /// <summary>
            /// Create dummy data for an API questioning process
            /// </summary>
            public void CreateDummyData()
            {
                List<Error> errors = new List<Error>()
                {
                    new Error()
                    {
                        Detail = "detail",
                        ErrorMessage = "errormessage"
                    }
                };
                // Only Errors is filled; this response type declares no Data member.
                this.Errors = errors.ToArray();
            }
        }
    }
}
