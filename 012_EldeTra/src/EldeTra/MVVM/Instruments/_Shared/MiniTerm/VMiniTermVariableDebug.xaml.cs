/*
 * Debug window listing the script's variables. It creates its own VMMiniTermVariableDebug, and
 * callers reach it through GetViewModel to refresh the list.
 */
using System.Windows;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
	/// <summary>
	/// Interaction logic for VMiniTermVariableDebug.xaml
	/// </summary>
	public partial class VMiniTermVariableDebug : Window
	{
		public VMiniTermVariableDebug()
		{
			InitializeComponent();
			DataContext = new VMMiniTermVariableDebug();
		}

		/// <summary>
		/// Returns null if DataContext has since been set to an object of another type.
		/// </summary>
		public VMMiniTermVariableDebug GetViewModel()
		{
			return DataContext as VMMiniTermVariableDebug;
		}
	}
}
