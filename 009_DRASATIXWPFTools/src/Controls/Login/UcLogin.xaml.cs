using System.Windows;

namespace DRASATIX.WPF.Tools.Controls.Login
{
    /// <summary>
    /// Login form; hosted in WndUcWrapper it closes the window with Okay once the login is
    /// accepted, or with Cancel.
    /// </summary>
    public partial class UcLogin : UcBase.UcBase
    {
        public UcLogin(VmLogin vm)
        {
            InitializeComponent();
            DataContext = vm;
            vm.LoginAccepted += (s, e) => DoAction(UcBase.CustomRoutedEventArgs.ActionE.Okay);
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DoAction(UcBase.CustomRoutedEventArgs.ActionE.Cancel);
        }
    }
}
