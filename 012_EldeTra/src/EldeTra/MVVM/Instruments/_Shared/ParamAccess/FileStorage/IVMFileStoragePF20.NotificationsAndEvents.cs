/*
 * Extends the base file-storage view model with start and finish notifications, a ProgressInfo, a
 * Preset result, and events for reading a configuration and for cancelling a transfer.
 */
using System;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
  public partial interface IVMFileStoragePF20 : IVMFileStorageBase
  {
    void NotifyGoStarted();

    void NotifyGoFinished(bool success, string message);

    ProgressInfo Progress { get; set; }

    Preset GetResult();

    event EventHandler<GoEventArgs> ReadConfigEvent;
    event EventHandler CancelTransferEvent;
  }
}
