/*
 * Carries a request to write one block to a file: directory, file name, a write mode, block
 * number, total blocks, block address, an md5 string and the block content. StringEnumConverter
 * serialises Mode as the enum member name rather than its number. The string backing fields start
 * empty, and both non-default constructors set all eight values through the property setters.
 */
#region
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataFileWriteReqV1 : DataBase, IDataGetSetParameter
	{
		#region Parameters
		private string _directory = "";
		private string _fileName = "";
		[JsonProperty("mode")]
		[JsonConverter(typeof(StringEnumConverter))]
		public ModeE Mode { get { return _mode;} set { _mode = value;} }
		
		/// <summary>
		/// Defaults to the first member, Undefined, when no mode is given.
		/// </summary>
		private ModeE _mode;
		private int _blockNr;
		private int _blocksTotal;
		private int _blockAddress;
		private string _md5 = "";
		private string _content = "";

		[JsonProperty("directory")]
		public string Directory
		{
			get { return _directory;  }
			set { _directory = value; }
		}
		[JsonProperty("filename")]
		public string FileName { get { return _fileName; } set { _fileName = value;} }
		
		[JsonProperty("blocknr")]
		public int BlockNr { get { return _blockNr; } set { _blockNr = value;} }

		[JsonProperty("blockstotal")]
		public int BlocksTotal { get { return _blocksTotal; } set { _blocksTotal = value;} }
       
		[JsonProperty("blockaddress")]
		public int BlockAddress { get { return _blockAddress; } set { _blockAddress = value;} }

		[JsonProperty("md5")]
		public string MD5 { get { return _md5; } set { _md5 = value;} }
		[JsonProperty("content")]
		public string Content { get { return _content; } set { _content = value;} }

		public override string Subtype { get; } = nameof(DataFileWriteReqV1);
		#endregion

        // Constructors
        #region Constructors
		public DataFileWriteReqV1()
		{

		}

		/// <summary>
		/// Copies every field, Content included, so the copy carries the full block payload.
		/// </summary>
		public DataFileWriteReqV1(DataFileWriteReqV1 origin)
		{
			Directory = origin.Directory;
			FileName = origin.FileName;
			Mode = origin.Mode;
            BlockNr = origin.BlockNr;
            BlocksTotal = origin.BlocksTotal;
            BlockAddress = origin.BlockAddress;
            MD5 = origin.MD5;
			Content = origin.Content;
		}

	    public DataFileWriteReqV1(string directory, string fileName, 
			ModeE mode, int blockNr, int blocksTotal, int blockAddress, string md5 ,string content)
	    {
			Directory = directory;
			FileName = fileName;
			Mode = mode;
			BlockNr = blockNr;
			BlocksTotal = blocksTotal;
			BlockAddress = blockAddress;
			MD5 = md5;
			Content = content;
	    }
	    /// <summary>
	    /// The enum is nested, so code outside refers to it as DataFileWriteReqV1.ModeE. Because
	    /// the converter writes member names such as "Append", renaming a member changes the text
	    /// on the wire.
	    /// </summary>
	    public enum ModeE
	    {
	        Undefined,
	        NoOverwrite,
	        Overwrite,
			Append,
		}

	    private void UpdateParameter()
	    {
            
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
