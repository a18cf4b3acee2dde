#region
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// Asks for the descriptions of a parameter, or of a whole branch when Recursive is set. The
	/// reply comes in numbered packages (DataGetParamDescriptionResV1).
	/// </summary>
	public class DataGetParamDescriptionReqV1 : DataReqResLoopingBase
	{
		/// <summary>
		/// Which fields each description carries. Member names are the wire values.
		/// </summary>
		public enum ContentE
		{
			All,
			AllInformation,
			CodeValue,
			CodeDescription,
			ParamCodeValue,
			ParamCodeDescriptionValue,
		}

		/// <summary>
		/// Which parameters by how they are kept. Member names are the wire values.
		/// </summary>
		public enum PersistencyE
		{
			All,
			Static,
			Persistent,
			Runtime,
			DynamicRoot,
		}

		/// <summary>
		/// Which parameters by access. Member names are the wire values.
		/// </summary>
		public enum ModeE
		{
			All,
			Read,
			Write,
			ReadWrite,
		}

		#region Parameters

		[JsonProperty("fullcode")]
		public string FullCode { get; set; }

		[JsonProperty("recursive")]
		public bool Recursive { get; set; }

		[JsonProperty("content")]
		[JsonConverter(typeof(StringEnumConverter))]
		public ContentE Content { get; set; }

		[JsonProperty("persistency")]
		[JsonConverter(typeof(StringEnumConverter))]
		public PersistencyE Persistency { get; set; }

		[JsonProperty("mode")]
		[JsonConverter(typeof(StringEnumConverter))]
		public ModeE Mode { get; set; }

		[JsonProperty("userpassword")]
		public string UserPassword { get; set; }

		public override string Subtype { get; } = nameof(DataGetParamDescriptionReqV1);

		#endregion

		// Constructors
		#region Constructors

		public DataGetParamDescriptionReqV1()
		{

		}

		public DataGetParamDescriptionReqV1(string fullCode, bool recursive, ContentE content, PersistencyE persistency, ModeE mode, string userPassword)
		{
			FullCode = fullCode;
			Recursive = recursive;
			Content = content;
			Persistency = persistency;
			Mode = mode;
			UserPassword = userPassword;
		}

		#endregion

		// Methods
		#region Methods

		/// <summary>
		/// The persistency as used in file names and messages, e.g. "Persistent".
		/// </summary>
		public static string PersistencyToString(PersistencyE persistency)
		{
			return persistency.ToString();
		}

		#endregion
	}
}
