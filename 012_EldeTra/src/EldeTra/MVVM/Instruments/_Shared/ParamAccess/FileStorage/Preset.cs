/*
 * Holds one named set of parameter-read settings: the code filter, recursion, password, and the
 * content, persistency and mode choices, expressed with the telegram library's request enums.
 */
using TelegramLib;
using System.Collections.Generic;
using static TelegramLib.DataGetParamDescriptionReqV1;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
	public class Preset
	{
		public string Label { get; set; }
		public bool IsEditAllowed { get; set; }
		public string FullCode { get; set; }
		public bool Recursive { get; set; }
		public string UserPassword { get; set; }
		public DataGetParamDescriptionReqV1.ContentE Content { get; set; }
		/// <summary>
		/// A list rather than a single value, so one preset can name several persistencies at once.
		/// </summary>
		public List<DataGetParamDescriptionReqV1.PersistencyE> Persistencies { get; set; }
		public DataGetParamDescriptionReqV1.ModeE Mode { get; set; }
	}
}
