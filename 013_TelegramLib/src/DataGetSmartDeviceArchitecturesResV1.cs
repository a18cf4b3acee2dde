/*
 * Carries the architectures returned for that request under the JSON name architectures, and can
 * render them as text. Both non-default constructors store the given list instance itself, so
 * later changes to that list show through.
 */
#region
using System.Collections.Generic;
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataGetSmartDeviceArchitecturesResV1 : DataBase
	{
        #region Parameters

        [JsonProperty("architectures")]
		public List<SmartDeviceArchitecture> Architectures { get; set; }

        public override string Subtype { get; } = nameof(DataGetSmartDeviceArchitecturesResV1);

        #endregion

        // Constructors
        #region Constructors

        public DataGetSmartDeviceArchitecturesResV1()
		{

		}

		public DataGetSmartDeviceArchitecturesResV1(DataGetSmartDeviceArchitecturesResV1 origin)
		{
		    Architectures = origin.Architectures;
		}

	    public DataGetSmartDeviceArchitecturesResV1(List<SmartDeviceArchitecture> architecture)
	    {
            Architectures = architecture;

	    }
        
		#endregion

        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return $@"ToSimpleProtocol: Not supported";
        }
        /// <summary>
        /// Formats each entry as model, model number, version and description joined by " | ". The
        /// delimiter goes only before the second and later entries. An empty list yields "", and a
        /// null list throws when the loop starts.
        /// </summary>
        public string ArchitecturesToString(string delimiter = "\r\n")
        {
            var val = "";
            foreach (var item in Architectures)
            {
                val += (val.Length > 0 ? delimiter : "") + $"{item.Model} | {item.ModelNumber} | {item.Version} | {item.Description}";
            }
            return val;
        }
        #endregion
	}
}
