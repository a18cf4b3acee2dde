using System.Windows;

namespace EldeTra.MVVM.Settings
{
	public interface ISettingsNotification
	{
		void SettingsChanged(Window source, Reason reason);
	}

	/// <summary>
	/// Unknown is 0, so it is also the default value.
	/// </summary>
	public enum Reason
	{
		Unknown,
		Cancel,
		Discard,
		Apply,
		Okay,
	}
}
