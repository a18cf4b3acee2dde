/*
 * Offers static helpers that combine the GET, POST and PUT coefficient commands into single calls.
 * Get runs a filtered GET and returns null for no result. Exists and CreateOrUpdate both build on
 * it. CreateOrUpdate chooses between POST and PUT based on how many records match the incoming ID.
 * Results are IDs, with -1 meaning no ID was obtained, and all messages go to the caller's error
 * list.
 */
using BriraBex.Command;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BriraBex.Custom
{
    public class EquipmentChannelCoeffs
    {
        /// <summary>
        /// Says how many matches Exists requires. Each value is compared against the count returned
        /// by Get.
        /// </summary>
        public enum QuantityE
        {
            None,
            Once,
            OnceAndMore,
            MoreThanOnce
        }

        /// <summary>
        /// Returns -1 when the POST gives no response or no Data. Otherwise it returns the ID of
        /// the first row in Data.
        /// </summary>
        public static int Create(string apiServer, POSTEquipmentChannelCoeffsDataReq equipment, ref List<string> errors)
        {
            var data = new POSTEquipmentChannelCoeffs.DataRequest(equipment);

            var proxy = new POSTEquipmentChannelCoeffs(apiServer);
            var resp = proxy.Send(data, ref errors);

            if (resp == null || resp.Data == null)
            {
                return -1;
            }

            return resp.Data[0].EquipmentChannelCoefID.Value;
        }

        public static int CreateOrUpdate(string apiServer, POSTorPUTEquipmentChannelCoeffsDataReq equipment, ref List<string> errors)
        {
            int? id = default(int?);

            // Looks up existing records with an exact filter built from the incoming
            // EquipmentChannelCoefID. A failed GET also gives null here.
            var existingEquipment = Custom.EquipmentChannelCoeffs.Get(apiServer, new GETEquipmentChannelCoeffsData(equipment.EquipmentChannelCoefID), FilterTypeE.Exact, ref errors);

            // No match, or a failed lookup, leads to a POST. The new ID is taken from the first
            // returned row, or stays null when nothing comes back.
            if (existingEquipment == null)
            {
                var req = new POSTEquipmentChannelCoeffs.DataRequest(equipment);

                var proxy = new POSTEquipmentChannelCoeffs(apiServer);
                var resp = proxy.Send(req, ref errors);

                id = (resp == null || resp.Data == null || resp.Data.Length == 0) ? default(int?) : resp.Data[0].EquipmentChannelCoefID;
            }
            else if (existingEquipment.Count == 1)
            {
                var req = new PUTEquipmentChannelCoeffs.DataRequest(equipment);

                var proxy = new PUTEquipmentChannelCoeffs(apiServer);
                // The PUT is sent with EquipmentChannelCoefID, and that
                // same value is returned.
                var resp = proxy.Send(existingEquipment[0].EquipmentChannelCoefID, req, ref errors);

                // The existing ID is kept only when the PUT returned a response with no Errors. A
                // null response or any reported error leaves id null, so the method returns -1.
                id = (resp == null || resp.Errors != null) ? default(int?) : existingEquipment[0].EquipmentChannelCoefID;
            }
            else
            {
                // Two or more matches block both POST and PUT. The IDs are listed with "|" between
                // them, and id stays null.
                errors.Add(MethodBase.GetCurrentMethod().ReflectedType.FullName + "." + MethodBase.GetCurrentMethod().Name + "(): " + "Cannot create equipment. Items exist already " + string.Join("|", existingEquipment.Select(e => e.EquipmentChannelID)));
            }

            // A null id becomes -1. Otherwise the new or existing record ID is returned.
            return id == null ? -1 : id.Value;
        }

        /// <summary>
        /// Sends the update directly, with no lookup. The parsed response, or null, is passed back
        /// unchanged.
        /// </summary>
        public static PUTEquipmentChannelCoeffs.DataResponse Update(string apiServer, int id, PUTEquipmentChannelCoeffsDataReq equipment, ref List<string> errors)
        {
            var data = new PUTEquipmentChannelCoeffs.DataRequest(equipment);

            var proxy = new PUTEquipmentChannelCoeffs(apiServer);
            return proxy.Send(id, data, ref errors);
        }

        public static bool Exists(string apiServer, GETEquipmentChannelCoeffsData filter, FilterTypeE filterType, QuantityE quantity, ref List<string> errors)
        {
            bool exists = false;

            var existingEquipment = Custom.EquipmentChannelCoeffs.Get(apiServer, filter, filterType, ref errors);
            // A null from Get counts as zero matches, so a failed GET makes QuantityE.None true.
            var count = existingEquipment == null ? 0 : existingEquipment.Count;

            // For a count of 2: None is false, Once is false, OnceAndMore is true and MoreThanOnce
            // is true. For a count of 0, only None is true.
            switch (quantity)
            {
                case QuantityE.None:
                    exists = (count == 0);
                    break;
                case QuantityE.Once:
                    exists = (count == 1);
                    break;
                case QuantityE.OnceAndMore:
                    exists = (count >= 1);
                    break;
                case QuantityE.MoreThanOnce:
                    exists = (count > 1);
                    break;
            }

            return exists;
        }

        public static List<GETEquipmentChannelCoeffsData> Get(string apiServer, GETEquipmentChannelCoeffsData filter, FilterTypeE filterType, ref List<string> errors)
        {
            var proxy = new GETEquipmentChannelCoeffs(apiServer);
            var resp = proxy.Send(filter, filterType, ref errors);

            // Returns null, never an empty list, when the GET fails or finds nothing. Callers test
            // for null instead of Count == 0.
            if (resp == null || resp.Data.Length == 0)
            {
                return null;
            }

            return resp.Data.ToList();
        }
    }
}
