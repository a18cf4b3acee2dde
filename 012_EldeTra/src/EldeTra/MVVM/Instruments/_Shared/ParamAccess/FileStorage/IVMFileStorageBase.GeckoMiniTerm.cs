/*
 * Adds a GeckoMiniTerm link property to the partial base file-storage view model interface.
 */
using ScriptNRunLib;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
  public partial interface IVMFileStorageBase
  {
    ScriptNRunLib.Gecko4ScriptNRun GeckoMiniTerm { get; set; }
  }
}
