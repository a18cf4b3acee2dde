/*
 * Sends updates for a single equipment record to the server through the inherited PUT request code
 * and turns the reply into a DataResponse. The typed Send serializes only the Equipment part of a
 * DataRequest and passes that JSON to the string overload. The string overload performs the
 * request, parses the body and lets the parsed response add its own errors to the shared list.
 * Failures reach the caller through that ref list, not as exceptions. DoTest reads record 2 with a
 * GET and writes the same data back with a PUT.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BriraBex.Command
{
    public class PUTEquipment : PUT
    {
        public PUTEquipment(string apiServer)
        : base(apiServer, "api/equipment")
        { }


        /// <summary>
        /// Members left null in data.Equipment are left out of the JSON, so the body carries only
        /// the fields that were set.
        /// </summary>
        public DataResponse Send(int? id, DataRequest data, ref List<string> errors)
        {
            var dataAsJson = JsonConvert.SerializeObject(data.Equipment, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            return Send(id, dataAsJson, ref errors);
        }

        public DataResponse Send(int? id, string dataAsJson, ref List<string> errors)
        {
            DataResponse oResponse = null;
            RestSharp.IRestResponse restResponse = null;

            try
            {
                // Anything thrown here, during parsing or inside CheckForErrors goes to the catch
                // below. If the throw comes after deserialization, the parsed response is still
                // returned.
                restResponse = SendRequest(id, dataAsJson, ref errors);

                oResponse = JsonConvert.DeserializeObject<DataResponse>(restResponse.Content);
                if (oResponse != null)
                {
                    oResponse.CheckForErrors(ref errors);
                }
            }
            catch (Exception ex)
            {
                // The reply body is added to the message when there is one. For example, a failure
                // with an empty body ends in "/ Content: [No answer received]".
                var content = restResponse != null && !string.IsNullOrEmpty(restResponse.Content) ? restResponse.Content : "[No answer received]";
                // The errors list must already exist, because a failure is recorded by adding to
                // it.
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message + "/ Content: " + content);
            }

            return oResponse;
        }

        public static void DoTest(string apiServer, ref List<string> errors)
        {
            int id = 2;
            var getProxy = new GETEquipment(apiServer);

            var getDataRequest = new GETEquipmentData()
            {
                EquipmentID = id
            };

            var req = getDataRequest.ToExactFilter();
            var getDataResponse = getProxy.Send(req, ref errors);

            // The PUT runs only when the exact-ID lookup gave back one row with a non-null ID.
            // Otherwise the method ends quietly, and errors holds only what the GET added.
            if (getDataResponse != null && getDataResponse.Data.Length == 1)
            {
                if (getDataResponse.Data[0].EquipmentID != null)
                {
                    var putProxy = new PUTEquipment(apiServer);
                    var equipment = getDataResponse.Data[0];

                    var putDataRequest = new DataRequest { Equipment = new PUTEquipmentDataReq(equipment) };
                    var response = putProxy.Send(equipment.EquipmentID, putDataRequest, ref errors);
                }
            }
        }

        #region Inner Classes

        public class DataRequest : IData
        {
            public PUTEquipmentDataReq Equipment { get; set; }

            public DataRequest() { }
            public DataRequest(PUTEquipmentDataReq equipment)
            {
                Equipment = equipment;
            }
            /// <summary>
            /// Turns the combined create-or-update request shape into the update-only request type.
            /// </summary>
            public DataRequest(POSTorPUTEquipmentDataReq equipment)
            {
                Equipment = new PUTEquipmentDataReq(equipment);
            }

            public void CreateDummyData()
            {
                this.Equipment = new PUTEquipmentDataReq
                {
                    ManufacturerSN = "09-0724",
                    SN = "09-0724",
                    LaborNr = "L101",
                    EquipmentModelID = 1,
                    ParentEquipmentID = null,
                    ClientID = null,
                    CustomLabel = null
                };
            }
        }

        public class DataResponse : DataResponseBase, IData
        {
            public DataResponse() : base() { }


            /// <summary>
            /// Puts one sample entry into Errors.
            /// </summary>
            public void CreateDummyData()
            {
                var errors = new List<Error>()
                {
                    new Error { Detail = "detail", ErrorMessage = "errormessage" }
                };
                this.Errors = errors.ToArray();
            }
        }

        #endregion
    }
}
