/*
 * Fetches data points from the "api/datapoints" endpoint of an API server and turns the JSON reply
 * into a DataResponse. A DataPoint is first rendered as an exact or a text filter. That filter
 * string goes to the string overload, which sends the request through the inherited SendRequest,
 * converts the reply to text and deserializes it. Problems inside that overload are appended to
 * the caller's errors list rather than thrown, and the result is then null. DoTest runs the raw
 * response helpers and then the typed Send calls against the same endpoint.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BriraBex.Command
{
    public class GETDataPoints : GET
    {
        public GETDataPoints(string apiServer) : base(apiServer, "api/datapoints") { }

        public DataResponse Send(DataPoint filter, FilterTypeE filterType, ref List<string> errors)
        {
            // Only FilterTypeE.Exact selects the exact form; any other enum value falls through to
            // the text filter.
            string stFilter = filterType == FilterTypeE.Exact ? filter.ToExactFilter() : filter.ToTextFilter();

            return this.Send(stFilter, ref errors);
        }

        /// <summary>
        /// All request, conversion and deserialization work sits inside the try block, so the
        /// caller gets either a DataResponse or null plus new entries in errors.
        /// </summary>
        public DataResponse Send(string filter, ref List<string> errors)
        {
            DataResponse res = null;
            try
            {
                IRestResponse restResponse = this.SendRequest(ApiServer, this.Command, filter, ref errors);

                res = JsonConvert.DeserializeObject<DataResponse>(RESTBase.IRestResponseToString(restResponse, ref errors));
                // JsonConvert returns null for an empty or "null" body without throwing. When a
                // response object exists, its ErrorMessage is recorded so the null result is not
                // silent.
                if (res == null && restResponse != null)
                {
                    errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + restResponse.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // Each error entry is prefixed with the declaring type's full name and the method
                // name, so entries from different commands can be told apart in the shared list.
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message);
            }
            return res;
        }

        public static void DoTest(string apiServer, ref List<string> errors)
        {
            string path = "api/datapoints";
            string filter = "";

            GET get = new GET(apiServer, path);

            // Get structure
            IRestResponse restResponse = get.SendRequest(apiServer, path, filter, ref errors);

            // The results are discarded; these calls only run each conversion helper so that any
            // problem lands in errors.
            _ = RESTBase.IRestResponseToString(restResponse, ref errors);
            _ = RESTBase.IRestResponseToJObject(restResponse, ref errors);
            _ = RESTBase.IRestResponseToJsonAccess(restResponse, ref errors).GetValue("data|#0|EquipmentChannelName", '|', "#", ref errors);

            // Do structure
            GETDataPoints rb = new GETDataPoints(apiServer);

            // The empty filter asks for the unfiltered list, and reading Data[0] assumes the reply
            // holds at least one data point.
            string value = rb.Send(filter, ref errors).Data[0].EquipmentChannelName;

            // The same DataPointID = 1 point is sent once as a text filter and once as an exact
            // filter, so the two filter forms can be compared.
            string text = new DataPoint
            {
                DataPointID = 1
            }.ToTextFilter();
            value = rb.Send(text, ref errors).Data[0].EquipmentChannelName;
            text = new DataPoint
            {
                DataPointID = 1
            }.ToExactFilter();
            value = rb.Send(text, ref errors).Data[0].EquipmentChannelName;
        }

        /// <summary>
        /// Reply envelope: the JSON "data" array maps to Data, and the other envelope members come
        /// from DataResponseBase.
        /// </summary>
        public class DataResponse : DataResponseBase, IData
        {
            [JsonProperty(PropertyName = "data")]
            public DataPoint[] Data { get; set; } // Properties array

            /// <summary>
            /// Replaces Data with one fixed "Temperature" point. The point has ID 1 on channel 11
            /// with coefficient set 5, and its optional links and flags are left null.
            /// </summary>
            public void CreateDummyData()
            {
                List<DataPoint> dataList = new List<DataPoint>
                {
                    new DataPoint
                    {
                    DataPointID = 1,
                    EquipmentChannelID = 11,
                    EquipmentChannelCoefID = 5,
                    CalibrationPointID = null,
                    RefChannelDataPointEquipmentChannelID = null,
                    Timestamp = DateTime.Parse("2020-09-20T00:00:00.000Z"),
                    RawValue = 110,
                    Value = 25,
                    Deviation = 0.12,
                    Uncertainty = 0.05,
                    UseValue = null,
                    UseValueForFit = null,
                    UseValueForMonitoring = null,
                    EquipmentChannelName = "Temperature"
                    }
                };
                Data = dataList.ToArray();
            }
        }
    }
}
