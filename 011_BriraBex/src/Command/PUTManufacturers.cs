/*
 * Updates a manufacturer entry and reports a yes-or-no result. The typed Send serializes the
 * Manufacturer payload, copies it into a new ManufacturerBase and serializes again, so only base
 * fields go out. The string overload calls the inherited request and treats a body of exactly "{}"
 * as success. Exceptions are caught and written to the error list. DoTest fetches manufacturer 2,
 * renames it and writes it back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BriraBex.Command
{
    public class PUTManufacturers : PUT
    {
        public PUTManufacturers(string apiServer)
        : base(apiServer, "api/manufactueres")
        { }


        public bool Send(int? id, DataRequest data, ref List<string> errors)
        {
            // Going through a fresh ManufacturerBase removes members that belong to any derived
            // runtime type. Nulls are dropped in both serializations.
            var dataAsJsonTmp = JsonConvert.SerializeObject(data.Manufacturer, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            var manfacturerBase = new ManufacturerBase();
            JsonConvert.PopulateObject(dataAsJsonTmp, manfacturerBase);
            var dataAsJson = JsonConvert.SerializeObject(manfacturerBase, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            return Send(id, dataAsJson, ref errors);
        }

        public bool Send(int? id, string dataAsJson, ref List<string> errors)
        {
            var success = false;
            RestSharp.IRestResponse restResponse = null;

            try
            {
                restResponse = SendRequest(id, dataAsJson, ref errors);

                // Success needs a response whose content is exactly "{}". A null response, an
                // empty body or any other text gives false.
                success =
                    restResponse != null &&
                    !string.IsNullOrEmpty(restResponse.Content) &&
                    restResponse.Content == "{}";
            }
            catch (Exception ex)
            {
                var content = restResponse != null && !string.IsNullOrEmpty(restResponse.Content) ? restResponse.Content : "[No answer received]";
                // The class and method name start the message, and the body or "[No answer
                // received]" ends it.
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message + "/ Content: " + content);
            }

            return success;
        }

        public static void DoTest(string apiServer, ref List<string> errors)
        {
            int id = 2;
            var getProxy = new GETManufacturers(apiServer);

            var getDataRequest = new Manufacturer()
            {
                ManufacturerID = id
            };

            var req = getDataRequest.ToExactFilter();
            var getDataResponse = getProxy.Send(req, ref errors);

            if (getDataResponse != null && getDataResponse.Data.Length == 1)
            {
                if (getDataResponse.Data[0].ManufacturerID != null)
                {
                    var putProxy = new PUTManufacturers(apiServer);
                    var manufacturer = getDataResponse.Data[0];
                    // A name such as "Acme" becomes "Acme_214" or similar, using the current
                    // millisecond. A null name becomes "debug".
                    manufacturer.ManufacturerName = manufacturer.ManufacturerName == null ? "debug" : string.Format("{0}_{1}", manufacturer.ManufacturerName, DateTime.Now.Millisecond);

                    // The PUT is sent with the fetched manufacturer's ID.
                    var putDataRequest = new DataRequest { Manufacturer = manufacturer };
                    var response = putProxy.Send(manufacturer.ManufacturerID, putDataRequest, ref errors);
                }
            }
        }

        #region Inner Classes

        public class DataRequest : IData
        {
            public ManufacturerBase Manufacturer { get; set; }

            /// <summary>
            /// Fills in a sample manufacturer that has only a name.
            /// </summary>
            public void CreateDummyData()
            {
                this.Manufacturer = new ManufacturerBase
                {
                    ManufacturerName = "testFamily"
                };
            }
        }

        #endregion
    }
}
