/*
 * Payload for data sent in numbered packages, carrying the package number, total package count,
 * package size and a label under lowercase JSON names. ToSimpleProtocol is virtual and returns the
 * not-supported marker. Subtype is the fixed literal "DataReqResLoopBase", which does not match
 * the class name.
 */
#region
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
	public class DataReqResLoopingBase: DataBase
	{
		#region Parameters

		[JsonProperty("packagenr")]
		public int PackageNr { get; set; }

		[JsonProperty("packagestotal")]
		public int PackagesTotal { get; set; }

		[JsonProperty("packagesize")]
		public int PackageSize { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        public override string Subtype { get; } = "DataReqResLoopBase";

        #endregion

        // Constructors
        #region Constructors

        public DataReqResLoopingBase()
		{

		}

		public DataReqResLoopingBase(int packageNr, int packagesTotal, int packageSize, string label)
		{
			PackageNr = packageNr;
			PackagesTotal = packagesTotal;
			PackageSize = packageSize;
			Label = label;
		}
        #endregion
        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return $@"*** NOT SUPPORTED ***";
        }
        #endregion

    }
}
