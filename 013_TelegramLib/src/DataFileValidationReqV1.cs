/*
 * Requests validation of a file, named by directory and file name, against an md5 string, using
 * the JSON names directory, filename and md5. The three backing fields start as empty strings. A
 * default-constructed request therefore serialises empty values rather than nulls, unless a setter
 * stores null.
 */
#region
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataFileValidationReqV1 : DataBase, IDataGetSetParameter
	{
		private string _directory = "";
		private string _fileName = "";
		private string _md5 = "";

		#region Parameters

		[JsonProperty("directory")]
		public string Directory
		{
			get { return _directory;  }
			set { _directory = value; }
		}

		[JsonProperty("filename")]
		public string FileName
		{
			get { return _fileName; }
			set
			{
				_fileName = value;
			}
		}

		[JsonProperty("md5")]
		public string MD5
		{
			get { return _md5; }
			set
			{
				_md5 = value;
			}
		}

		public override string Subtype { get; } = nameof(DataFileValidationReqV1);

		#endregion

        // Constructors
        #region Constructors

		public DataFileValidationReqV1()
		{

		}

		/// <summary>
		/// Copies all three values through the property setters, so the copy holds the same strings
		/// as the origin.
		/// </summary>
		public DataFileValidationReqV1(DataFileValidationReqV1 origin)
		{
			Directory = origin.Directory;
			FileName = origin.FileName;
		    MD5 = origin.MD5;
        }

	    public DataFileValidationReqV1(string directory, string fileName, string md5)
	    {
	        Directory = directory;
            FileName = fileName;
	        MD5 = md5;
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
