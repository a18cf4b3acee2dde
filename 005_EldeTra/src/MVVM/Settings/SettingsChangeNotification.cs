using System.Windows;

namespace EldeTra.MVVM.Settings
{
	public interface ISettingsNotification
	{
		/// <summary>
		/// source is the window that reports (a Window) or null; typed as object so that a class
		/// implementing this also loads where WPF is absent.
		/// </summary>
		void SettingsChanged(object source, Reason reason);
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
