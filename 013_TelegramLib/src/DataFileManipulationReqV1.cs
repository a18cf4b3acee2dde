#region
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// Checks, deletes, copies, moves or measures a file on the instrument. The target fields are
	/// used by Copy and Move only.
	/// </summary>
	public class DataFileManipulationReqV1 : DataBase
	{
		/// <summary>
		/// Member names are the wire values.
		/// </summary>
		public enum ManipulationE
		{
			Exists,
			Delete,
			Copy,
			Move,
			Size,
		}

		#region Parameters

		[JsonProperty("manipulation")]
		[JsonConverter(typeof(StringEnumConverter))]
		public ManipulationE Manipulation { get; set; }

		[JsonProperty("directory")]
		public string Directory { get; set; }

		[JsonProperty("filename")]
		public string FileName { get; set; }

		[JsonProperty("directorydst")]
		public string DirectoryDst { get; set; }

		[JsonProperty("filenamedst")]
		public string FileNameDst { get; set; }

		public override string Subtype { get; } = nameof(DataFileManipulationReqV1);

		#endregion

		// Constructors
		#region Constructors

		public DataFileManipulationReqV1()
		{

		}

		public DataFileManipulationReqV1(ManipulationE manipulation, string directory, string fileName, string directoryDst, string fileNameDst)
		{
			Manipulation = manipulation;
			Directory = directory;
			FileName = fileName;
			DirectoryDst = directoryDst;
			FileNameDst = fileNameDst;
		}

		#endregion
	}
}
