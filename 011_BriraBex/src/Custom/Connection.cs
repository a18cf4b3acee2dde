using BriraBex.Command;
using System.Collections.Generic;

namespace BriraBex.Custom
{
    public class Connection
    {
        /// <summary>
        /// True only when the GET returns any response; an empty result still counts as available.
        /// </summary>
        public static bool IsAvailable(string apiServer, ref List<string> errors)
        {
            // This only checks that the API responds.
            // We look for a non-existing equipment in Pelnerel.
            var filter = new GETEquipmentData { EquipmentID = -1 };
            var cmd = new GETEquipment(apiServer);
            return cmd.Send(filter, FilterTypeE.Exact, ref errors) != null;
        }
    }
}
