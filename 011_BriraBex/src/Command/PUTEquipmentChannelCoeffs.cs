/*
 * Updates one set of equipment channel coefficients on the server and returns the parsed reply. A
 * DataRequest carries the payload. The typed Send serializes only its EquipmentChannelCoeffs
 * member, skipping nulls, and passes the text to the string overload. The string overload sends
 * the inherited request, deserializes the body into a DataResponse and has that response add any
 * server errors to the caller's list. Exceptions are caught and written to the same list, so
 * callers should check both the list and a null return. DoTest reads coefficient set 2, changes
 * Coef1 and writes it back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BriraBex.Command
{
    public class PUTEquipmentChannelCoeffs : PUT
    {
        public PUTEquipmentChannelCoeffs(string apiServer)
        : base(apiServer, "api/equipmentchannelcoeffs")
        { }


        /// <summary>
        /// data must not be null. Only the EquipmentChannelCoeffs object is sent, not the wrapper
        /// around it.
        /// </summary>
        public DataResponse Send(int? id, DataRequest data, ref List<string> errors)
        {
            var dataAsJson = JsonConvert.SerializeObject(data.EquipmentChannelCoeffs, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            return Send(id, dataAsJson, ref errors);
        }

        public DataResponse Send(int? id, string dataAsJson, ref List<string> errors)
        {
            DataResponse oResponse = null;
            RestSharp.IRestResponse restResponse = null;

            try
            {
                // The base-class call sends the id and the JSON body. Its content is then parsed
                // as a DataResponse.
                restResponse = SendRequest(id, dataAsJson, ref errors);

                // If parsing yields null, no error check runs and null is returned without any
                // entry added here.
                oResponse = JsonConvert.DeserializeObject<DataResponse>(restResponse.Content);
                if (oResponse != null)
                {
                    oResponse.CheckForErrors(ref errors);
                }
            }
            catch (Exception ex)
            {
                var content = restResponse != null && !string.IsNullOrEmpty(restResponse.Content) ? restResponse.Content : "[No answer received]";
                // Each entry starts with the declaring type's full name and the method name, then
                // the exception message and the body, e.g.
                // "BriraBex.Command.PUTEquipmentChannelCoeffs.Send(): <message>/ Content: <body>".
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message + "/ Content: " + content);
            }

            return oResponse;
        }

        public static void DoTest(string apiServer, ref List<string> errors)
        {
            int id = 2;
            var getProxy = new GETEquipmentChannelCoeffs(apiServer);

            var getDataRequest = new GETEquipmentChannelCoeffsData()
            {
                EquipmentChannelCoefID = id
            };

            var req = getDataRequest.ToExactFilter();
            var getDataResponse = getProxy.Send(req, ref errors);

            // The write happens only when the exact lookup found one row whose ID is set.
            if (getDataResponse != null && getDataResponse.Data.Length == 1)
            {
                if (getDataResponse.Data[0].EquipmentChannelCoefID != null)
                {
                    var putProxy = new PUTEquipmentChannelCoeffs(apiServer);
                    var equipment = getDataResponse.Data[0];
                    // Makes the write visible: a Coef1 of 2.5 becomes 3.5, and a missing Coef1 is
                    // set to -999.999.
                    equipment.Coef1 = equipment.Coef1 != null ? equipment.Coef1 + 1 : -999.999;

                    var putDataRequest = new DataRequest { EquipmentChannelCoeffs = new PUTEquipmentChannelCoeffsDataReq(equipment) };
                    // The fetched row's own ID is sent with the PUT, so that same record is
                    // overwritten.
                    var response = putProxy.Send(equipment.EquipmentChannelCoefID, putDataRequest, ref errors);
                }
            }
        }

        #region Inner Classes

        public class DataRequest : IData
        {
            public PUTEquipmentChannelCoeffsDataReq EquipmentChannelCoeffs { get; set; }

            public DataRequest() { }
            public DataRequest(PUTEquipmentChannelCoeffsDataReq data)
            {
                EquipmentChannelCoeffs = data;
            }
            /// <summary>
            /// Converts the combined create-or-update shape into the update-only request type.
            /// </summary>
            public DataRequest(POSTorPUTEquipmentChannelCoeffsDataReq data)
            {
                EquipmentChannelCoeffs = new PUTEquipmentChannelCoeffsDataReq(data);
            }

            public void CreateDummyData()
            {
                // The timestamp text ends in "Z", so DateTime.Parse converts it to local time, and
                // the value stored depends on the time zone of the machine that runs this.
                this.EquipmentChannelCoeffs = new PUTEquipmentChannelCoeffsDataReq
                {
                    EquipmentChannelCoefName = null,
                    EquipmentChannelID = 7,
                    Timestamp = DateTime.Parse("2020-09-16T22:21:09.000Z"),
                    Coef1 = 111,
                    Coef2 = 222,
                    Coef3 = 333,
                    Coef4 = 444,
                    Coef5 = 555,
                    Coef6 = 666
                };
            }
        }

        public class DataResponse : DataResponseBase, IData
        {
            public DataResponse() : base() { }

            /// <summary>
            /// Puts one sample error into Errors.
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
