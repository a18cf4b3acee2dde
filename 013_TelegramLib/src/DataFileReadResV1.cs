/*
 * Holds the reply to a block read: the block's number, size, total count and address, plus an md5
 * string and a content string, each under its JSON name. Neither non-default constructor sets MD5
 * or Content. A reply built with either of them, including a copy of another reply, keeps both
 * null until they are assigned.
 */
#region
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataFileReadResV1 : DataBase
	{

		#region Parameters

		[JsonProperty("blocknr")]
		public int BlockNr { get; set; }

		[JsonProperty("blocksize")]
		public int BlockSize { get; set; }

		[JsonProperty("blockstotal")]
		public int BlocksTotal { get; set; }

		[JsonProperty("blockaddress")]
		public int BlockAddress { get; set; }

		[JsonProperty("md5")]
		public string MD5 { get; set; }

		[JsonProperty("content")]
		public string Content { get; set; }

		public override string Subtype { get; } = nameof(DataFileReadResV1);

		#endregion

        // Constructors
        #region Constructors

		public DataFileReadResV1()
		{

		}

		public DataFileReadResV1(DataFileReadResV1 origin)
		{
			BlockNr = origin.BlockNr;
			BlockSize = origin.BlockSize;
			BlocksTotal = origin.BlocksTotal;
			BlockAddress = origin.BlockAddress;
		}

		public DataFileReadResV1(int blockNr, int blockSize, int blocksTotal, int blockAddress)
		{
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
            // Returns a fixed text that differs from the marker the request returns.
            return $@"ToSimpleProtocol: Not supported";
        }
        #endregion

	}
}
