/*
 * Fetches rows from api/equipmentchannelcoeffs and deserializes them into the nested DataResponse;
 * each row carries a channel id, a timestamp and six coefficient values. The filter-object
 * overload only builds a query string and delegates to the string overload. The string overload
 * owns the request, the body read and the JSON parse. It catches all exceptions and reports them
 * through the shared errors list, so callers see null plus messages, never a throw from it. DoTest
 * checks the endpoint end to end, and CreateDummyData supplies offline data.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BriraBex.Command
{
    public class GETEquipmentChannelCoeffs : GET
    {
        public GETEquipmentChannelCoeffs(string apiServer) : base(apiServer, "api/equipmentchannelcoeffs")
        {

        }

        /// <summary>
        /// req:    ExceptionS: none.
        /// impl:   ExceptionS: see IRestResponseToString().
        ///                     catch all and report.
        /// clean:  ExceptionS: see GET.Send().
        ///                     catch all and report.
        /// </summary>
        public DataResponse Send(GETEquipmentChannelCoeffsData filter, FilterTypeE filterType, ref List<string> errors)
        {
            // A filter built with anything but FilterTypeE.Exact gets the text form. The call runs
            // before any try, so a null filter is not caught.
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
        /// a GetEquipmentChannelCoeffs command returns a list ie data IS an array.
        /// </summary>  
        public DataResponse Send(string filter, ref List<string> errors)
        {
            DataResponse ret = null;
            try
            {
                IRestResponse response = SendRequest(ApiServer, Command, filter, ref errors);
                //  catch all and report.
                ret = JsonConvert.DeserializeObject<DataResponse>(IRestResponseToString(response, ref errors));
                // Deserializing an empty body gives null, not an exception. Only then, and only
                // with a response object, RestSharp's ErrorMessage is added after the prefix
                // BriraBex.Command.GETEquipmentChannelCoeffs.Send(): . Server errors inside a
                // parsed reply stay in its Errors property.
                if ((ret == null) && (response != null))
                {
                    errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + response.ErrorMessage);

                    return ret;
                }
            }
            catch (Exception e)
            {
                // Covers the request, the body read and the parse. ret has not been assigned on
                // any path that reaches here, so the method returns null.
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Data[2] reads the third entry, so with fewer than three rows or a null Send result this
        /// throws; nothing here catches.
        /// </summary>
        public static void DoTest(string apiServer, ref List<string> errors)
        {
            string resource = @"api/equipmentchannelcoeffs";
            string filter = "";

            GET command = new GET(apiServer, resource);
            var r = command.SendRequest(apiServer, resource, filter, ref errors);

            var data = RESTBase.IRestResponseToString(r, ref errors);
            var jObject = RESTBase.IRestResponseToJObject(r, ref errors);
            var coef1 = RESTBase.IRestResponseToJsonAccess(r, ref errors).GetValue("data|#2|Coef1", '|', "#", ref errors);
            // deserialize data to Dto
            GETEquipmentChannelCoeffs filterCommand = new GETEquipmentChannelCoeffs(apiServer);
            var id1 = filterCommand.Send(filter, ref errors).Data[2].Coef1;

            // send filter
            GETEquipmentChannelCoeffsData filter1 = new GETEquipmentChannelCoeffsData { EquipmentChannelCoefID = (int?)2 };
            // Filters on EquipmentChannelCoefID 2; the text and exact queries then both read Coef1
            // of the first returned row.
            string queryFilter = filter1.ToTextFilter();
            var id2 = filterCommand.Send(queryFilter, ref errors).Data[0].Coef1;

            // send filter
            queryFilter = filter1.ToExactFilter();
            var id3 = filterCommand.Send(queryFilter, ref errors).Data[0].Coef1;
        }

        public class DataResponse : DataResponseBase, IData
        {
            /// <summary>
            /// list ie an array.
            /// </summary>
            [JsonProperty(PropertyName = "data")]
            public GETEquipmentChannelCoeffsData[] Data { get; set; }

            /// <summary>
            /// Replaces any earlier Data with three fixed rows. The two rows for channel 7 share
            /// coefficients 2 to 6 and differ only in Coef1.
            /// </summary>
            public void CreateDummyData()
            {

                List<GETEquipmentChannelCoeffsData> equipmentsChannelsCoeffs = new List<GETEquipmentChannelCoeffsData>
                {
                    new GETEquipmentChannelCoeffsData { EquipmentChannelCoefID = 2 , EquipmentChannelCoefName = null ,EquipmentChannelID = 7 , Timestamp = DateTime.Parse("2020-09-16T22:21:09.000Z"),Coef1 = 111 ,   Coef2 = 222 ,Coef3 = 333 ,Coef4 = 444 ,Coef5 = 555 ,Coef6 = 666},
                    new GETEquipmentChannelCoeffsData { EquipmentChannelCoefID = 3 , EquipmentChannelCoefName = null ,EquipmentChannelID = 7 , Timestamp = DateTime.Parse("2020-09-16T20:29:48.000Z"),Coef1 = 1121 , Coef2 = 222 ,Coef3 = 333 ,Coef4 = 444 ,Coef5 = 555 ,Coef6 = 666},
                    new GETEquipmentChannelCoeffsData { EquipmentChannelCoefID = 5 , EquipmentChannelCoefName = null ,EquipmentChannelID = 11, Timestamp = DateTime.Parse("2019-09-22T23:30:37.000Z"),Coef1 = 99.9325 ,     Coef2 = 0.003910358, Coef3 = -0.00000057101, Coef4 = -0.0000000000055073, Coef5 = 0, Coef6 = 0}
                 };

                Data = equipmentsChannelsCoeffs.ToArray();
            }
        }
    }
}
