/*
 * Window listing mini-term commands from a VMMiniTermCommands data context, with a button that
 * copies the whole list to the clipboard as text.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
    /// <summary>
    /// Interaction logic for VMiniTermCommands.xaml
    /// </summary>
    public partial class VMiniTermCommands : Window
    {
        #region Constructor

        public VMiniTermCommands()
        {
            InitializeComponent();
        }

        public VMiniTermCommands(VMMiniTermCommands vm)
        {
            InitializeComponent();
            this.DataContext = vm;
        }

        #endregion Constructor

        #region Event handlers

        /// <summary>
        /// Each command becomes one line of semicolon-separated parts, with empty examples and
        /// description left out together with their separators: Code "X", no get example, set
        /// example "X 5" and description "Sets X" give "X;X 5;Sets X", while a command with only a
        /// code gives "X;". Nothing happens when the data context or its list is missing; clipboard
        /// errors are shown in a message box instead of being thrown.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            VMMiniTermCommands vm = this.DataContext as VMMiniTermCommands;

            if (vm != null && vm.Commands != null)
            {
                string Result = "";
                foreach (MMiniTermCommands.Command element in vm.Commands)
                {
                    Result = Result + element.Code + ";";
                    Result += string.IsNullOrEmpty(element.GetExample) ? "" : element.GetExample + ";";
                    Result += string.IsNullOrEmpty(element.SetExample) ? "" : element.SetExample + ";";
                    Result += string.IsNullOrEmpty(element.Description) ? "" : element.Description;
                    Result += System.Environment.NewLine;
                }
                try
                {
                    Clipboard.SetText(Result);
                    MessageBox.Show("List copied to clipboard", "Command list", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show("Could not copy list to clipboard" + System.Environment.NewLine + ex.Message, "Command list", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        #endregion Event handlers
    }
}
