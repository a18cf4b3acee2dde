/*
 * Static helpers over the POST, PUT and GET equipment commands that return an id, a list, a
 * response or a boolean. Every helper builds its command from the apiServer string and passes the
 * caller's errors list by ref. Problems surface as -1 for ids and null for lists. CreateOrUpdate
 * runs Get with an Exact filter on the manufacturer serial, then chooses between a POST followed
 * by a PUT, a PUT alone, or an error message. Exists reduces the result of Get to a boolean by
 * checking its count against a QuantityE rule.
 */
using BriraBex.Command;
using System.Collections.Generic;
using System.Linq;

namespace BriraBex.Custom
{
    public class Equipment
    {
        /// <summary>
        /// Returns the EquipmentID of the first record in the POST response, or -1 when the
        /// response or its Data is null.
        /// </summary>
        public static int Create(string apiServer, POSTEquipmentDataReq equipment, ref List<string> errors)
        {
            POSTEquipment.DataRequest request = new POSTEquipment.DataRequest(equipment);

            POSTEquipment cmd = new POSTEquipment(apiServer);
            POSTEquipment.DataResponse response = cmd.Send(request, ref errors);

            if (response == null || response.Data == null)
            {
                return -1;
            }
            else
            {
                return response.Data[0].EquipmentID.Value;
            }
        }

        /// <summary>
        /// Returns the id of the created or updated equipment. It returns -1 when a command fails
        /// or when the serial lookup finds more than one item.
        /// </summary>
        public static int CreateOrUpdate(string apiServer, POSTorPUTEquipmentDataReq equipment, ref List<string> errors)
        {
            // Stays null on any failure path and on the many-items branch, and the closing check
            // turns null into -1.
            int? id = null;

            // Search for existing items (Search by MNSN)
            var resItems = Equipment.Get(apiServer, new GETEquipmentData(equipment.ManufacturerSN), FilterTypeE.Exact, ref errors);

            // No items, create new
            if (resItems == null)
            {
                POSTEquipment.DataRequest request = new POSTEquipment.DataRequest(equipment);

                POSTEquipment cmd = new POSTEquipment(apiServer);
                POSTEquipment.DataResponse response = cmd.Send(request, ref errors);

                if (response == null || response.Data == null || response.Data.Length == 0)
                    id = null;
                else
                {
                    // The new id is read before the PUT. If the PUT fails, id is reset to null, so
                    // the caller gets -1 even though the POST already created the record.
                    id = response.Data[0].EquipmentID;

                    // The POST carries only the serial and the MBWNR; the other fields follow
                    // with the PUT the update below sends.
                    var update = new PUTEquipment(apiServer).Send(id, new PUTEquipment.DataRequest(equipment), ref errors);
                    if (update == null || update.Errors != null)
                        id = null;
                }
            }

            // One item, update it
            else if (resItems.Count == 1)
            {
                // A single match is updated in place, and its existing EquipmentID becomes the
                // returned id.
                var request = new PUTEquipment.DataRequest(equipment);

                var cmd = new PUTEquipment(apiServer);
                var response = cmd.Send(resItems[0].EquipmentID, request, ref errors);

                if (response == null || response.Errors != null)
                    id = null;
                else
                    id = resItems[0].EquipmentID;
            }

            // Many items, report an error
            else
            {
                // The message names the calling class and method and joins the matching ids with
                // "|", for example "…Items exist already 4|9". id stays null here, so the method
                // returns -1.
                errors.Add($"{System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType.FullName}.{System.Reflection.MethodInfo.GetCurrentMethod().Name}(): Cannot create equipment. Items exist already {string.Join("|", resItems.Select(e => e.EquipmentID))}");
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
        /// Sends the PUT without any lookup and returns the raw response, which may be null, so the
        /// caller checks it.
        /// </summary>
        public static PUTEquipment.DataResponse Update(string apiServer, int id, PUTEquipmentDataReq equipment, ref List<string> errors)
        {
            PUTEquipment.DataRequest request = new PUTEquipment.DataRequest(equipment);

            PUTEquipment cmd = new PUTEquipment(apiServer);
            return cmd.Send(id, request, ref errors);
        }

        /// <summary>
        /// The count rule Exists applies to the number of items found.
        /// </summary>
        public enum QuantityE
        {
            None,
            Once,
            OnceAndMore,
            MoreThanOnce
        }

        /// <summary>
        /// A null result from Get becomes an empty list before the count is checked. For example,
        /// None with no matches returns true, and OnceAndMore with no matches returns false.
        /// </summary>
        public static bool Exists(string apiServer, GETEquipmentData filter, FilterTypeE filterType, QuantityE quantity, ref List<string> errors)
        {
            bool exists = false;

            // Search for existing items
            var resItems = Equipment.Get(apiServer, filter, filterType, ref errors) ?? new List<GETEquipmentData>();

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
        /// Returns null both when the response is null and when Data is empty, so callers cannot
        /// tell "no match" from "no response".
        /// </summary>
        public static List<GETEquipmentData> Get(string apiServer, GETEquipmentData filter, FilterTypeE filterType, ref List<string> errors)
        {
            GETEquipment cmd = new GETEquipment(apiServer);
            GETEquipment.DataResponse response = cmd.Send(filter, filterType, ref errors);

            if (response == null || response.Data.Length == 0)
                return null;
            else
                return response.Data.ToList();
        }
    }
}
