/*
 * Lists the file-storage user controls; the members take the implicit values 0 and 1.
 */
namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
  public enum UserControlsE : int
  {
    FileStoragePF20,
    FileStorageXyz
  }
}
