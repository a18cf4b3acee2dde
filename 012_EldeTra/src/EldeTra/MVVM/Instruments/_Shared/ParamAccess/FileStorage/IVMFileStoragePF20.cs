namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
	/// <summary>
	/// Operations of the storage panel that are called from outside the view model.
	/// </summary>
	public interface IVMFileStoragePF20
	{
		void CancelTransfer();
		Preset GetResult();
		void NotifyGoFinished(bool success, string message);
		void NotifyGoStarted();
		void SelectDirectory();
	}
}
