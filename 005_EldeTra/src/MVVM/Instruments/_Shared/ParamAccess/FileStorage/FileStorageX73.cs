/*
 * Marks instruments whose id contains "73" or "SLX" anywhere, case-sensitive, for the base
 * file-storage behaviour, e.g. "SLX200" matches.
 */
using System;
using System.Collections.Generic;

using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Environment;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    public class FileStorageX73 : FileStorageBase
    {
        public FileStorageX73(string idCommand, string id, string sn) : base(idCommand, id, sn)
        {
            
        }

        protected override bool IsInstrument(string id)
        {
            return IsInstrumentStatic(id);
        }

        public static bool IsInstrumentStatic(string id)
        { 
            return id.Contains("73") || id.Contains("SLX");
        }

        public static List<string> GetSupportedInstrumentsStatic()
        {
            // Display names for the instruments this class matches.
            return new List<string>() {"DRASATIX *73", "DRASATIX *SLX" };
        }
    }
}
