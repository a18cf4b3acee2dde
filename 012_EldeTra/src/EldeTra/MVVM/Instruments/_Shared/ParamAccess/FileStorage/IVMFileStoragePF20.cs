/*
 * Declares the directory-picking and transfer-cancel actions a caller can invoke directly.
 */
namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
	public partial interface IVMFileStoragePF20
	{
		void CancelTransfer();
		void SelectDirectory();
	}
}
