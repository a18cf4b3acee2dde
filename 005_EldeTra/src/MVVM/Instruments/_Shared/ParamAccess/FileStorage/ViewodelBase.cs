/*
 * Contracts for file-storage user controls: enabling or disabling all controls, and a view model
 * for the transfer. That view model reports when a transfer starts and ends, exposes progress and
 * a resulting Preset, and raises read and cancel events.
 */
using System;
using System.Windows.Controls;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
	public interface IControlEnable
	{
		void EnableAll();
		void DisableAll();
	}

	public interface IVMFileStoragePF20 : IVMFileStorageBase
	{
		void NotifyGoStarted();
		void NotifyGoFinished(bool success, string message);
		ProgressInfo Progress { get; set; }

		Preset GetResult();

		event EventHandler<GoEventArgs> ReadConfigEvent;
		event EventHandler CancelTransferEvent;
	}

	public enum UserControlsE
	{
		FileStoragePF20,
		FileStorageXyz
	}
}
