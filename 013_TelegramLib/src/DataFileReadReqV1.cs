/*
 * Carries a request to read one block of a file, named by directory and file name plus block
 * number, block size, total block count and block address. Each value is serialised under the
 * lowercase JSON name in its attribute. The copy constructor and the full constructor both set all
 * six values. ToSimpleProtocol returns a fixed not-supported marker, so this request has no
 * plain-text form.
 */
#region
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataFileReadReqV1 : DataBase, IDataGetSetParameter
	{
	

		#region Parameters

		[JsonProperty("directory")]
		public string Directory { get; set; }

		[JsonProperty("filename")]
		public string FileName { get; set; }

		[JsonProperty("blocknr")]
		public int BlockNr { get; set; }

		[JsonProperty("blocksize")]
		public int BlockSize { get; set; }

		[JsonProperty("blockstotal")]
		public int BlocksTotal { get; set; }
       
		[JsonProperty("blockaddress")]
		public int BlockAddress { get; set; }

		/// <summary>
		/// Subtype is fixed to the class name, so every instance reports the same tag whatever its
		/// fields hold.
		/// </summary>
		public override string Subtype { get; } = nameof(DataFileReadReqV1);

		#endregion

        // Constructors
        #region Constructors

		public DataFileReadReqV1()
		{

		}

		public DataFileReadReqV1(DataFileReadReqV1 origin)
		{
			Directory = origin.Directory;
			FileName = origin.FileName;
            BlockNr = origin.BlockNr;
            BlockSize = origin.BlockSize;
            BlocksTotal = origin.BlocksTotal;
            BlockAddress = origin.BlockAddress;
        }

	    public DataFileReadReqV1(string directory, string fileName, int blockNr, int blockSize, int blocksTotal, int blockAddress)
	    {
	        Directory = directory;
	        FileName = fileName;
	        BlockNr = blockNr;
	        BlockSize = blockSize;
	        BlocksTotal = blocksTotal;
	        BlockAddress = blockAddress;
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
