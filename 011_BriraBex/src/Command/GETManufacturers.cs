/*
 * Reads manufacturers from api/manufacturers into Manufacturer records held by the nested
 * DataResponse. A filter object is turned into a query string and passed to the string Send. That
 * overload makes the request, parses the JSON and records any failure in the errors list,
 * returning null. DoTest checks the live endpoint with an unfiltered and a text-filtered query,
 * and CreateDummyData offers three fixed manufacturers.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BriraBex.Command
{
    public class GETManufacturers : GET
    {
        public GETManufacturers(string apiServer) : base(apiServer, "api/manufacturers")
        {

        }

        /// <summary>
        /// req:    ExceptionS: none.
        /// impl:   ExceptionS: see IRestResponseToString().
        ///                     catch all and report.
        /// clean:  ExceptionS: see GET.Send().
        ///                     catch all and report.
        /// </summary>
        public DataResponse Send(GETManufacturersData filter, FilterTypeE filterType, ref List<string> errors)
        {
            // Only FilterTypeE.Exact picks the exact form. A null filter throws here, outside the
            // guarded code.
            string filterStr = (filterType == FilterTypeE.Exact) ? filter.ToExactFilter() : filter.ToTextFilter();
            return Send(filterStr, ref errors);
        }

        /// <summary>
        /// req:    ExceptionS: none.
        /// impl:   ExceptionS: see IRestResponseToString().
        /// 
        ///                     catch all and report.
        /// clean:  ExceptionS: see SendRequest().
        ///                     catch all and report.
        ///                     
        /// a GetManufacturers command returns a list ie data IS an array.
        /// </summary>  
        public DataResponse Send(string filter, ref List<string> errors)
        {
            DataResponse ret = null;
            try
            {
                // ApiServer and Command come from the GET base, constructed here with the
                // api/manufacturers path.
                IRestResponse response = SendRequest(ApiServer, Command, filter, ref errors);
                //  catch all and report.
                ret = JsonConvert.DeserializeObject<DataResponse>(IRestResponseToString(response, ref errors));
                // A null result from the parser, as with an empty body, logs RestSharp's
                // ErrorMessage behind BriraBex.Command.GETManufacturers.Send(): and returns null.
                // Errors sent by the server in a parsed reply are not checked.
                if ((ret == null) && (response != null))
                {
                    errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + response.ErrorMessage);

                    return ret;
                }
            }
            catch (Exception e)
            {
                // ret is still null here on every path, so a failed request or malformed JSON
                // gives one prefixed message and a null result.
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Sends no exact query. Both typed reads use Data[0] and throw on a null or empty result,
        /// as nothing is caught.
        /// </summary>
        public static void DoTest(string apiServer, ref List<string> errors)
        {
            string resource = @"api/manufacturers";
            string filter = "";

            GET command = new GET(apiServer, resource);
            var r = command.SendRequest(apiServer, resource, filter, ref errors);
            var data = RESTBase.IRestResponseToString(r, ref errors);
            var jObject = RESTBase.IRestResponseToJObject(r, ref errors);
            var manufacturerName = RESTBase.IRestResponseToJsonAccess(r, ref errors).GetValue("data|#0|ManufacturerName", '|', "#", ref errors);
            // deserialize data to Dto
            GETManufacturers filterCommand = new GETManufacturers(apiServer);
            var id1 = filterCommand.Send(filter, ref errors).Data[0].ManufacturerName;

            // send filter
            Manufacturer filter1 = new Manufacturer { ManufacturerID = (int?)1 };
            // filter1 sets only ManufacturerID 1 and feeds the text query.
            string queryFilter = filter1.ToTextFilter();
            var id2 = filterCommand.Send(queryFilter, ref errors).Data[0].ManufacturerName;
        }

        public class DataResponse : DataResponseBase, IData
        {
            /// <summary>
            /// list ie an array.
            /// </summary>
            [JsonProperty(PropertyName = "data")]
            public Manufacturer[] Data { get; set; }

            /// <summary>
            /// Overwrites Data with three fixed manufacturers, ids 1 to 3; any earlier Data is
            /// dropped.
            /// </summary>
            public void CreateDummyData()
            {
                List<Manufacturer> manufacturers = new List<Manufacturer>
                {
                    new Manufacturer{ ManufacturerID = 1 , ManufacturerName = "adsf"},
                    new Manufacturer{ ManufacturerID = 2 , ManufacturerName = "newManufacturerUpdated"},
                    new Manufacturer{ ManufacturerID = 3 , ManufacturerName = "DRASATIX Calibration AG"}
                };

                Data = manufacturers.ToArray();
            }
        }
    }
}
