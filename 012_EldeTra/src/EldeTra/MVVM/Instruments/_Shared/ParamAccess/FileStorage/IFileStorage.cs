/*
 * Contract for a host of file transfers that holds a Gecko4ScriptNRun link and status and progress
 * text, and takes progress reports.
 */
using System;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
  public interface IFileStorage
  {
    ScriptNRunLib.Gecko4ScriptNRun GeckoMT { get; set; }
    string Status { get; set; }
    string Progress { get; set; }

    void FileTransferProgress(string report, string data);
  }
}
