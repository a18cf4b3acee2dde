/*
 * Sends an update for an equipment family and returns true only when the server replies with an
 * empty JSON object. The typed Send first copies the payload into a new EquipmentFamilyBase
 * through JSON, so only base members are sent, and then hands the text to the string overload.
 * Errors come only from caught exceptions and from what the base request adds. DoTest renames
 * family 2 and puts it back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BriraBex.Command
{
    /// <summary>
    /// Update call for equipment families, sent to "api/equipmentfamilies".
    /// </summary>
    public class PUTEquipmentFamily : PUT
    {
        public PUTEquipmentFamily(string apiServer)
        : base(apiServer, "api/equipmentfamilies")
        { }


        public bool Send(int? id, DataRequest data, ref List<string> errors)
        {
            // Serializing, populating a new base instance and serializing again strips any members
            // of a derived runtime type. Null members are left out at each step.
            var dataAsJsonTmp = JsonConvert.SerializeObject(data.EquipmentFamily, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            var equipmentFamilyBase = new EquipmentFamilyBase();
            JsonConvert.PopulateObject(dataAsJsonTmp, equipmentFamilyBase);
            var dataAsJson = JsonConvert.SerializeObject(equipmentFamilyBase, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            return Send(id, dataAsJson, ref errors);
        }

        public bool Send(int? id, string dataAsJson, ref List<string> errors)
        {
            var success = false;
            RestSharp.IRestResponse restResponse = null;

            try
            {
                restResponse = SendRequest(id, dataAsJson, ref errors);

                // True needs a non-null response whose content is exactly "{}". Any other reply
                // returns false without adding a message here.
                success =
                    restResponse != null &&
                    !string.IsNullOrEmpty(restResponse.Content) &&
                    restResponse.Content == "{}";
            }
            catch (Exception ex)
            {
                var content = restResponse != null && !string.IsNullOrEmpty(restResponse.Content) ? restResponse.Content : "[No answer received]";
                // The message is prefixed with the class and method names and ends with the reply
                // body or the no-answer placeholder.
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message + "/ Content: " + content);
            }

            return success;
        }

        public static void DoTest(string apiServer, ref List<string> errors)
        {
            int id = 2;
            var getProxy = new GETEquipmentFamilies(apiServer);

            var getDataRequest = new EquipmentFamily()
            {
                EquipmentFamilyID = id
            };

            var req = getDataRequest.ToExactFilter();
            var getDataResponse = getProxy.Send(req, ref errors);

            if (getDataResponse != null && getDataResponse.Data.Length == 1)
            {
                if (getDataResponse.Data[0].EquipmentFamilyID != null)
                {
                    var putProxy = new PUTEquipmentFamily(apiServer);
                    var equipmentFamily = getDataResponse.Data[0];
                    // Adds "_" and the current millisecond, so "Pumps" becomes for example
                    // "Pumps_58". A null name turns into "debug".
                    equipmentFamily.EquipmentFamilyName = equipmentFamily.EquipmentFamilyName == null ? "debug" : string.Format("{0}_{1}", equipmentFamily.EquipmentFamilyName, DateTime.Now.Millisecond);

                    // The fetched family object is placed straight into the base-typed property.
                    // Send trims it to the base members.
                    var putDataRequest = new DataRequest { EquipmentFamily = equipmentFamily };
                    var response = putProxy.Send(equipmentFamily.EquipmentFamilyID, putDataRequest, ref errors);
                }
            }
        }

        #region Inner Classes

        public class DataRequest : IData
        {
            public EquipmentFamilyBase EquipmentFamily { get; set; }

            /// <summary>
            /// Fills in a sample family that has only a name.
            /// </summary>
            public void CreateDummyData()
            {
                this.EquipmentFamily = new EquipmentFamilyBase
                {
                    EquipmentFamilyName = "testFamily"
                };
            }
        }

        #endregion
    }
}
