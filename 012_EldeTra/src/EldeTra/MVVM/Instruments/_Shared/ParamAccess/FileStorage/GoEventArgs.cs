/*
 * Carries the chosen output directory and the preset whose settings a read-and-store run should
 * use.
 */
using System;
using System.Runtime.CompilerServices;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    public class GoEventArgs : System.EventArgs
    {
        public string OutputDirectory { get; set; }
        public Preset Parameters { get; set; }
    }
}
