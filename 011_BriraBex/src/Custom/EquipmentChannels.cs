/*
 * Static helpers over the POST, PUT and GET equipment-channel commands that return ids, lists,
 * responses or booleans. Every helper builds its command from the apiServer string and reports
 * problems through the errors list passed by ref. CreateOrUpdate runs an Exact Get on the
 * EquipmentChannelID carried by the request. With no match it sends a POST, with one match a PUT,
 * and with more it adds an error message. Exists checks the number of Get results against a
 * QuantityE rule. Failed or ambiguous calls yield -1 for ids and null for lists.
 */
using BriraBex.Command;
using System.Collections.Generic;
using System.Linq;

namespace BriraBex.Custom
{
    public class EquipmentChannels
    {
        /// <summary>
        /// Returns the EquipmentChannelID of the first record in the POST response, or -1 when the
        /// response or its Data is null.
        /// </summary>
        public static int Create(string apiServer, POSTEquipmentChannelsDataReq equipment, ref List<string> errors)
        {
            POSTEquipmentChannels.DataRequest request = new POSTEquipmentChannels.DataRequest(equipment);

            POSTEquipmentChannels cmd = new POSTEquipmentChannels(apiServer);
            POSTEquipmentChannels.DataResponse response = cmd.Send(request, ref errors);

            if (response == null || response.Data == null)
            {
                return -1;
            }
            else
            {
                return response.Data[0].EquipmentChannelID.Value;
            }
        }

        /// <summary>
        /// Returns the channel id that was created or updated. It returns -1 on a failed command or
        /// when more than one channel matches.
        /// </summary>
        public static int CreateOrUpdate(string apiServer, POSTorPUTEquipmentChannelsDataReq equipment, ref List<string> errors)
        {
            int? id = null;

            // Search for existing items
            var resItems = EquipmentChannels.Get(apiServer, new GETEquipmentChannelsData(equipment.EquipmentChannelID), FilterTypeE.Exact, ref errors);

            // No items, create new
            if (resItems == null)
            {
                POSTEquipmentChannels.DataRequest request = new POSTEquipmentChannels.DataRequest(equipment);

                POSTEquipmentChannels cmd = new POSTEquipmentChannels(apiServer);
                POSTEquipmentChannels.DataResponse response = cmd.Send(request, ref errors);

                // Unlike Equipment.CreateOrUpdate, a successful POST here is not followed by a
                // PUT. The id is taken straight from the POST response.
                if (response == null || response.Data == null || response.Data.Length == 0)
                    id = null;
                else
                    id = response.Data[0].EquipmentChannelID;
            }

            // One item, update it
            else if (resItems.Count == 1)
            {
                // With exactly one match, the PUT targets that match's EquipmentChannelID, and the
                // same id is returned on success.
                var request = new PUTEquipmentChannels.DataRequest(equipment);

                var cmd = new PUTEquipmentChannels(apiServer);
                var response = cmd.Send(resItems[0].EquipmentChannelID, request, ref errors);

                if (response == null || response.Errors != null)
                    id = null;
                else
                    id = resItems[0].EquipmentChannelID;
            }

            // Many items, report an error
            else
            {
                // Lists the matching channel ids joined with "|", for example "3|7". id stays
                // null, so the method returns -1.
                errors.Add($"{System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.FullName}.{System.Reflection.MethodInfo.GetCurrentMethod().Name}(): Cannot create equipment. Items exist already {string.Join("|", resItems.Select(e => e.EquipmentChannelID))}");
            }

            if (id == null)
            {
                return -1;
            }
            else
            {
                return (int)id;
            }
        }

        /// <summary>
        /// Sends the PUT for the given id without checking that it exists, and returns the response
        /// unchanged, which may be null.
        /// </summary>
        public static PUTEquipmentChannels.DataResponse Update(string apiServer, int id, PUTEquipmentChannelsDataReq equipment, ref List<string> errors)
        {
            PUTEquipmentChannels.DataRequest request = new PUTEquipmentChannels.DataRequest(equipment);

            PUTEquipmentChannels cmd = new PUTEquipmentChannels(apiServer);
            return cmd.Send(id, request, ref errors);
        }

        /// <summary>
        /// The count rule used by Exists.
        /// </summary>
        public enum QuantityE
        {
            None,
            Once,
            OnceAndMore,
            MoreThanOnce
        }

        /// <summary>
        /// A null result from Get is treated as an empty list. For example, Once with two matches
        /// returns false, while MoreThanOnce with two matches returns true.
        /// </summary>
        public static bool Exists(string apiServer, GETEquipmentChannelsData filter, FilterTypeE filterType, QuantityE quantity, ref List<string> errors)
        {
            bool exists = false;

            // Search for existing items
            var resItems = EquipmentChannels.Get(apiServer, filter, filterType, ref errors) ?? new List<GETEquipmentChannelsData>();

            switch (quantity)
            {
                case QuantityE.None:
                    exists = resItems.Count == 0;
                    break;

                case QuantityE.Once:
                    exists = resItems.Count == 1;
                    break;

                case QuantityE.OnceAndMore:
                    exists = resItems.Count >= 1;
                    break;

                case QuantityE.MoreThanOnce:
                    exists = resItems.Count > 1;
                    break;
            }

            return exists;
        }

        /// <summary>
        /// The request goes out as one GET with the given filter and filter type.
        /// </summary>
        public static List<GETEquipmentChannelsData> Get(string apiServer, GETEquipmentChannelsData filter, FilterTypeE filterType, ref List<string> errors)
        {
            GETEquipmentChannels cmd = new GETEquipmentChannels(apiServer);
            GETEquipmentChannels.DataResponse response = cmd.Send(filter, filterType, ref errors);

            // A null response or empty Data both give null rather than an empty list, so callers
            // test for null before reading Count.
            if (response == null || response.Data.Length == 0)
                return null;
            else
                return response.Data.ToList();
        }
    }
}
