/*
 * Queries the api/equipment resource and maps the JSON reply onto the nested DataResponse, whose
 * data holds GETEquipmentData records. The typed Send turns a filter object into a query string
 * and hands it to the string Send. The string Send calls the inherited SendRequest, reads the body
 * with IRestResponseToString and deserializes it. Problems inside that call go into the caller's
 * errors list and yield null instead of an exception. DoTest drives a live server, and
 * CreateDummyData fills a response without any request.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BriraBex.Command
{
    public class GETEquipment : GET
    {
        public GETEquipment(string apiServer) : base(apiServer, "api/equipment")
        {

        }

        /// <summary>
        /// req:    ExceptionS: none.
        /// impl:   ExceptionS: see IRestResponseToString().
        ///                     catch all and report.
        /// clean:  ExceptionS: see GET.Send().
        ///                     catch all and report.
        /// </summary>
        public DataResponse Send(GETEquipmentData filter, FilterTypeE filterType, ref List<string> errors)
        {
            // Only FilterTypeE.Exact selects ToExactFilter, and every other value uses
            // ToTextFilter. This line sits outside any try, so a null filter throws to the caller.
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
        /// a GetEquipment command returns a list ie data IS an array.
        /// </summary>  
        public DataResponse Send(string filter, ref List<string> errors)
        {
            DataResponse ret = null;
            try
            {
                IRestResponse response = SendRequest(ApiServer, Command, filter, ref errors);
                //  catch all and report.
                ret = JsonConvert.DeserializeObject<DataResponse>(IRestResponseToString(response, ref errors));
                // An empty body deserializes to null without throwing. In that case the
                // transport's ErrorMessage is logged as BriraBex.Command.GETEquipment.Send(): plus
                // that message. The reply's own errors array is not inspected here; callers can
                // run CheckForErrors on it.
                if ((ret == null) && (response != null))
                {
                    errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + response.ErrorMessage);

                    return ret;
                }
            }
            catch (Exception e)
            {
                // ret is still null when this runs, since its only assignment is the deserialize
                // call. A failed request or malformed JSON therefore ends as one prefixed line and
                // a null result.
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Runs against a live server with no try. An empty-filter raw GET is read as text, as a
        /// JObject and through a path lookup, then typed queries follow. Data[0] throws when a Send
        /// returns null or an empty array.
        /// </summary>
        public static void DoTest(string apiServer, ref List<string> errors)
        {
            string resource = @"api/equipment";
            string filter = "";

            GET command = new GET(apiServer, resource);
            var r = command.SendRequest(apiServer, resource, filter, ref errors);

            var data = RESTBase.IRestResponseToString(r, ref errors);
            var jObject = RESTBase.IRestResponseToJObject(r, ref errors);
            var laborNr = RESTBase.IRestResponseToJsonAccess(r, ref errors).GetValue("data|#0|LaborNr", '|', "#", ref errors);
            // deserialize data to Dto
            GETEquipment filterCommand = new GETEquipment(apiServer);
            var id1 = filterCommand.Send(filter, ref errors).Data[0].EquipmentID;

            // send filter
            GETEquipmentData filter1 = new GETEquipmentData { EquipmentID= (int?)4 };
            string queryFilter = filter1.ToTextFilter();
            var id2 = filterCommand.Send(queryFilter, ref errors).Data[0].EquipmentID;

            // send filter
            queryFilter = filter1.ToExactFilter();
            // filter1 is reused, so the exact query targets the same EquipmentID 4 as the text
            // query.
            var id3 = filterCommand.Send(queryFilter, ref errors).Data[0].EquipmentID;
        }

        public class DataResponse : DataResponseBase, IData
        {
            /// <summary>
            /// list ie an array.
            /// </summary>
            [JsonProperty(PropertyName = "data")]
            public GETEquipmentData[] Data { get; set; }

            /// <summary>
            /// Overwrites Data with three fixed records for use without a server; any earlier Data
            /// is dropped.
            /// </summary>
            public void CreateDummyData()
            {

                List<GETEquipmentData> equipments = new List<GETEquipmentData>
                {
                    new GETEquipmentData{ EquipmentID = 1 , ManufacturerSN = "09-0724" , SN = "09-0724", LaborNr = "L101",    EquipmentModelID = 1 , ParentEquipmentID = null , ClientID = null, CustomLabel = null ,   EquipmentModelName = "373HX" , EquipmentFamilyID  = 1 , EquipmentFamilyName = "Dew Point Mirror" ,ManufacturerName = "null"},
                    new GETEquipmentData{ EquipmentID = 2 , ManufacturerSN = "0123456" , SN = "0123456",  LaborNr = "L000",    EquipmentModelID = 2 , ParentEquipmentID = null , ClientID = null, CustomLabel = null ,   EquipmentModelName = "473-SHX" , EquipmentFamilyID  = 1 , EquipmentFamilyName = "Dew Point Mirror",  ManufacturerName = null},
                    new GETEquipmentData{ EquipmentID = 3 , ManufacturerSN = "01234856" , SN = "01234856",  LaborNr = null,      EquipmentModelID = 3 , ParentEquipmentID = null , ClientID = null, CustomLabel = null ,   EquipmentModelName = "G1 Standard" , EquipmentFamilyID  = 2 , EquipmentFamilyName = "Humidity Generator", ManufacturerName = null}
                };

                Data = equipments.ToArray();
            }
        }
    }
}
