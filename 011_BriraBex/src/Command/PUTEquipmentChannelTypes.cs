/*
 * Updates an equipment channel type and reports success as a bool instead of a parsed response.
 * Before sending, the typed Send runs the payload through a JSON round trip into a fresh
 * EquipmentChannelTypeBase. The body then holds only that type's members. The string overload
 * sends the inherited request and counts only an exact "{}" reply as success. Exceptions are
 * logged into the caller's list. DoTest fetches type 2, changes its name and sends it back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BriraBex.Command
{
    public class PUTEquipmentChannelTypes : PUT
    {
        public PUTEquipmentChannelTypes(string apiServer)
        : base(apiServer, "api/equipmentchanneltype")
        { }


        public bool Send(int? id, DataRequest data, ref List<string> errors)
        {
            // The object in EquipmentChannelType may be of a derived type, as in DoTest, and
            // serializing it directly would include the derived members. Copying it into a new
            // base instance and serializing again keeps only the base fields. Nulls are skipped
            // both times.
            var dataAsJsonTmp = JsonConvert.SerializeObject(data.EquipmentChannelType, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            var equipmentChannelTypeBase = new EquipmentChannelTypeBase();
            JsonConvert.PopulateObject(dataAsJsonTmp, equipmentChannelTypeBase);
            var dataAsJson = JsonConvert.SerializeObject(equipmentChannelTypeBase, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            return Send(id, dataAsJson, ref errors);
        }

        public bool Send(int? id, string dataAsJson, ref List<string> errors)
        {
            var success = false;
            RestSharp.IRestResponse restResponse = null;

            try
            {
                restResponse = SendRequest(id, dataAsJson, ref errors);

                // Success requires the body to be exactly "{}". Any other body, including an error
                // object or whitespace, gives false, and this method adds no entry for that case.
                success =
                    restResponse != null &&
                    !string.IsNullOrEmpty(restResponse.Content) &&
                    restResponse.Content == "{}";
            }
            catch (Exception ex)
            {
                var content = restResponse != null && !string.IsNullOrEmpty(restResponse.Content) ? restResponse.Content : "[No answer received]";
                // The entry names the class and method and includes the reply body when one
                // arrived.
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message + "/ Content: " + content);
            }

            return success;
        }

        public static void DoTest(string apiServer, ref List<string> errors)
        {
            int id = 2;
            var getProxy = new GETEquipmentChannelTypes(apiServer);

            var getDataRequest = new EquipmentChannelType()
            {
                EquipmentChannelTypeID = id
            };

            var req = getDataRequest.ToExactFilter();
            var getDataResponse = getProxy.Send(req, ref errors);

            if (getDataResponse != null && getDataResponse.Data.Length == 1)
            {
                if (getDataResponse.Data[0].EquipmentChannelTypeID != null)
                {
                    var putProxy = new PUTEquipmentChannelTypes(apiServer);
                    var equipmentChannelType = getDataResponse.Data[0];
                    // A name of "Rack" becomes something like "Rack_437", using the current
                    // millisecond (0 to 999). Repeated runs keep adding suffixes, such as
                    // "Rack_437_12". A null name becomes "debug".
                    equipmentChannelType.EquipmentChannelTypeName = equipmentChannelType.EquipmentChannelTypeName == null ? "debug" : string.Format("{0}_{1}", equipmentChannelType.EquipmentChannelTypeName, DateTime.Now.Millisecond);

                    // The GET result is stored in a base-typed property. The round trip in Send
                    // removes any extra members.
                    var putDataRequest = new DataRequest { EquipmentChannelType = equipmentChannelType };
                    var response = putProxy.Send(equipmentChannelType.EquipmentChannelTypeID, putDataRequest, ref errors);
                }
            }
        }

        #region Inner Classes

        public class DataRequest : IData
        {
            public EquipmentChannelTypeBase EquipmentChannelType { get; set; }

            /// <summary>
            /// Fills in a sample payload that has only a name.
            /// </summary>
            public void CreateDummyData()
            {
                this.EquipmentChannelType = new EquipmentChannelTypeBase
                {
                    EquipmentChannelTypeName = "testFamily"
                };
            }
        }

        #endregion
    }
}
