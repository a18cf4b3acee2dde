/*
 * Shows the MiniTerm command list from its VMMiniTermCommands DataContext and offers a button that
 * copies the list to the clipboard as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
	/// <summary>
	/// Interaction logic for VMiniTermCommands.xaml
	/// </summary>
	public partial class VMiniTermCommands : Window
	{
		public VMiniTermCommands()
		{
			InitializeComponent();
		}
		public VMiniTermCommands(VMMiniTermCommands vm)
		{
			InitializeComponent();
			this.DataContext = vm;
		}
		/// <summary>
		/// Writes one line per command as Code;GetExample;SetExample;Description and drops each
		/// empty field together with its ';'. For example, a command without GetExample gives "X;X
		/// 1;text". Clipboard failures are caught and reported in a message box.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			VMMiniTermCommands vm = this.DataContext as VMMiniTermCommands;
			if (vm != null && vm.Commands != null)
			{
				StringBuilder sb = new StringBuilder();
				foreach (MMiniTermCommands.Command command in vm.Commands)
				{
					sb.Append(command.Code + ";"); 
					sb.Append(String.IsNullOrEmpty(command.GetExample) ? "" : command.GetExample + ";"); 
					sb.Append(String.IsNullOrEmpty(command.SetExample) ? "" : command.SetExample + ";"); 
					sb.Append(String.IsNullOrEmpty(command.Description) ? "" : command.Description);
					sb.Append(Environment.NewLine);
				}
				try
				{
					Clipboard.SetText(sb.ToString());
					MessageBox.Show("List copied to clipboard", "Command list", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				catch(Exception ex)
				{
					MessageBox.Show("Could not copy list to clipboard" + Environment.NewLine + ex.Message, "Command list", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}
	}
}
