/*
 * Declares the progress object that file-storage view models expose for binding.
 */
namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    public partial interface IVMFileStorageBase
    {
        ProgressInfo Progress { get; set; }
    }
}
