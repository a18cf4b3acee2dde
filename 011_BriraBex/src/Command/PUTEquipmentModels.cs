/*
 * Updates an equipment model and gives back a bool. The typed Send projects the payload onto
 * EquipmentModelBase through a JSON round trip, leaving out nulls, and forwards the result. The
 * string overload sends it through the inherited request and counts an exact "{}" reply as
 * success. Exceptions become entries in the shared error list. DoTest appends a suffix to model
 * 2's name and sends it back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BriraBex.Command
{
    public class PUTEquipmentModels : PUT
    {
        public PUTEquipmentModels(string apiServer)
        : base(apiServer, "api/equipmentmodels")
        { }


        public bool Send(int? id, DataRequest data, ref List<string> errors)
        {
            // The intermediate JSON fills a plain EquipmentModelBase, so fields from a derived
            // object, such as the GET result in DoTest, are not in the final body.
            var dataAsJsonTmp = JsonConvert.SerializeObject(data.EquipmentModel, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            var equipmentModelBase = new EquipmentModelBase();
            JsonConvert.PopulateObject(dataAsJsonTmp, equipmentModelBase);
            var dataAsJson = JsonConvert.SerializeObject(equipmentModelBase, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            return Send(id, dataAsJson, ref errors);
        }

        public bool Send(int? id, string dataAsJson, ref List<string> errors)
        {
            var success = false;
            RestSharp.IRestResponse restResponse = null;

            try
            {
                restResponse = SendRequest(id, dataAsJson, ref errors);

                // The check is an exact string comparison, so even a reply like "{ }" counts as
                // failure.
                success =
                    restResponse != null &&
                    !string.IsNullOrEmpty(restResponse.Content) &&
                    restResponse.Content == "{}";
            }
            catch (Exception ex)
            {
                var content = restResponse != null && !string.IsNullOrEmpty(restResponse.Content) ? restResponse.Content : "[No answer received]";
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message + "/ Content: " + content);
            }

            return success;
        }

        public static void DoTest(string apiServer, ref List<string> errors)
        {
            int id = 2;
            var getProxy = new GETEquipmentModels(apiServer);

            var getDataRequest = new EquipmentModel()
            {
                EquipmentModelID = id
            };

            var req = getDataRequest.ToExactFilter();
            var getDataResponse = getProxy.Send(req, ref errors);

            if (getDataResponse != null && getDataResponse.Data.Length == 1)
            {
                if (getDataResponse.Data[0].EquipmentModelID != null)
                {
                    var putProxy = new PUTEquipmentModels(apiServer);
                    var equipmentModel = getDataResponse.Data[0];
                    // "M10" becomes for example "M10_903". The suffix is the current millisecond,
                    // so two quick runs may repeat it. A null name becomes "debug".
                    equipmentModel.EquipmentModelName = equipmentModel.EquipmentModelName == null ? "debug" : string.Format("{0}_{1}", equipmentModel.EquipmentModelName, DateTime.Now.Millisecond);

                    // The model from the GET goes back out under its own ID.
                    var putDataRequest = new DataRequest { EquipmentModel = equipmentModel };
                    var response = putProxy.Send(equipmentModel.EquipmentModelID, putDataRequest, ref errors);
                }
            }
        }

        #region Inner Classes

        public class DataRequest : IData
        {
            public EquipmentModelBase EquipmentModel { get; set; }

            /// <summary>
            /// Fills in a sample model that has only a name.
            /// </summary>
            public void CreateDummyData()
            {
                this.EquipmentModel = new EquipmentModelBase
                {
                    EquipmentModelName = "testFamily"
                };
            }
        }

        #endregion
    }
}
