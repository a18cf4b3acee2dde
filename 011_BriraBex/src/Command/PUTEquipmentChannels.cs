/*
 * Builds the body for the update call from a DataRequest and reads the server's reply back as a
 * DataResponse. The typed Send picks out the EquipmentChannels payload, serializes it without
 * nulls and forwards it to the string overload. The string overload performs the request,
 * deserializes the reply and lets the response check itself for errors. Both the transport failure
 * and the server error paths end up in the same ref list. DoTest sends channel 2 back unchanged
 * after fetching it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BriraBex.Command
{
    /// <summary>
    /// Update call for one equipment channel, sent to "api/equipmentchannels" with the id passed
    /// separately.
    /// </summary>
    public class PUTEquipmentChannels : PUT
    {
        public PUTEquipmentChannels(string apiServer)
        : base(apiServer, "api/equipmentchannels")
        { }


        /// <summary>
        /// Serializes only data.EquipmentChannels. Properties that are null in it do not appear in
        /// the body.
        /// </summary>
        public DataResponse Send(int? id, DataRequest data, ref List<string> errors)
        {
            var dataAsJson = JsonConvert.SerializeObject(data.EquipmentChannels, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            return Send(id, dataAsJson, ref errors);
        }

        public DataResponse Send(int? id, string dataAsJson, ref List<string> errors)
        {
            DataResponse oResponse = null;
            RestSharp.IRestResponse restResponse = null;

            try
            {
                // The id goes to the base class apart from the body, so the JSON does not need to
                // carry the channel ID.
                restResponse = SendRequest(id, dataAsJson, ref errors);

                // A body that parses to null skips CheckForErrors, so the method returns null with
                // nothing added to errors here.
                oResponse = JsonConvert.DeserializeObject<DataResponse>(restResponse.Content);
                if (oResponse != null)
                {
                    oResponse.CheckForErrors(ref errors);
                }
            }
            catch (Exception ex)
            {
                // The server's reply is added to the error text when it is not empty. Otherwise
                // the placeholder "[No answer received]" shows that no body came back.
                var content = restResponse != null && !string.IsNullOrEmpty(restResponse.Content) ? restResponse.Content : "[No answer received]";
                // A response that was already parsed before the exception is still returned below.
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + ex.Message + "/ Content: " + content);
            }

            return oResponse;
        }

        public static void DoTest(string apiServer, ref List<string> errors)
        {
            int id = 2;
            var getProxy = new GETEquipmentChannels(apiServer);

            var getDataRequest = new GETEquipmentChannelsData()
            {
                EquipmentChannelID = id
            };

            var req = getDataRequest.ToExactFilter();
            var getDataResponse = getProxy.Send(req, ref errors);

            // All three conditions must hold for the update: a response exists, it has exactly one
            // row, and that row has an ID. Zero or two rows skip the PUT.
            if (getDataResponse != null && getDataResponse.Data.Length == 1)
            {
                if (getDataResponse.Data[0].EquipmentChannelID != null)
                {
                    var putProxy = new PUTEquipmentChannels(apiServer);
                    var equipmentChannel = getDataResponse.Data[0];

                    // The fetched channel is rebuilt as an update request and sent back under its
                    // own ID, so no field changes on the server unless the conversion changes it.
                    var putDataRequest = new DataRequest { EquipmentChannels = new PUTEquipmentChannelsDataReq(equipmentChannel) };
                    var response = putProxy.Send(equipmentChannel.EquipmentChannelID, putDataRequest, ref errors);
                }
            }
        }

        #region Inner Classes

        public class DataRequest : IData
        {
            public PUTEquipmentChannelsDataReq EquipmentChannels { get; set; }

            public DataRequest() { }
            public DataRequest(PUTEquipmentChannelsDataReq data)
            {
                EquipmentChannels = data;
            }
            /// <summary>
            /// Accepts the combined create-or-update shape and converts it to the update-only
            /// request type.
            /// </summary>
            public DataRequest(POSTorPUTEquipmentChannelsDataReq data)
            {
                EquipmentChannels = new PUTEquipmentChannelsDataReq(data);
            }

            /// <summary>
            /// Fills in sample channel values with every flag set to false.
            /// </summary>
            public void CreateDummyData()
            {
                this.EquipmentChannels = new PUTEquipmentChannelsDataReq
                {
                    EquipmentChannelName = "Ohms (low)",
                    EquipmentChannelTypeID = 1,
                    EquipmentID = 66,
                    IsMonitoredChannel = false,
                    IsReferenceChannel = false,
                    IsActive = false,
                    EquipmentChannelNameAlias = null
                };
            }
        }

        public class DataResponse : DataResponseBase, IData
        {
            public DataResponse() : base() { }


            /// <summary>
            /// Puts one sample error entry into Errors.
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
