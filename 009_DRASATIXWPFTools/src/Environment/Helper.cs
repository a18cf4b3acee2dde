/*
 * Builds a per-process identifier from the machine name and the current process start time,
 * computing it on the first request and caching it in a static field.
 */
using System;
using System.Diagnostics;
namespace DRASATIX.WPF.Tools.Environment
{
    public class Helper
    {
        private static string _uniqueGeckoName = "";
				
		public static string GetUniqueGeckoName()
		{
			if (string.IsNullOrEmpty(_uniqueGeckoName))
			_uniqueGeckoName = string.Format("{0}_EldeTra_{1}", System.Environment.MachineName, GetApplicationStartupTime());
			return _uniqueGeckoName;
		}
		public static DateTime GetApplicationStartupTime()
		=> Process.GetCurrentProcess().StartTime;
    }
}
