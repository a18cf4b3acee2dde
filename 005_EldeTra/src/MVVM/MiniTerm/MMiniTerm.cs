/*
 * Keeps the MBasicInstrumentReader passed to its constructor in a field, and WriteToCOM returns an
 * empty string for any input.
 */
using System.Security.Cryptography;

using System.Net.NetworkInformation;

using NLog;
using NLog.Config;
using NLog.Targets;

using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.MiniTerm
{
    //------------------------------------------------------------------------------------------------------------------

    class MMiniTerm
    {
		EldeTra.MVVM.Basic.MBasicInstrumentReader _reader;

		public MMiniTerm(EldeTra.MVVM.Basic.MBasicInstrumentReader r)
		{
			_reader = r;
		}

		public string WriteToCOM(string s)
		{
			return "";
		}
    }
}
