/*
 * Wraps the report control around a new or supplied view model and, unless it already has one,
 * gives that view model a close callback that calls DoAction with the Close action.
 */
using System.Windows;

namespace UserControls.Report
{
    /// <summary>
    /// Interaction logic for UcReport.xaml
    /// </summary>
    public partial class UcReport
    {
        public UcReport()
        {
            InitializeComponent();
            var vm = new VMReport();
            if (vm.CloseAction == null)
            {
                vm.CloseAction =
                    () =>
                    DoAction(CustomRoutedEventArgs.ActionE.Close);
            }
            DataContext = vm;
        }

        public UcReport(VMReport vmReport)
        {
            InitializeComponent();
            // An existing CloseAction is kept, so a caller can set its own close handling before
            // passing the view model in.
            if (vmReport.CloseAction == null)
            {
                vmReport.CloseAction =
                    () =>
                        DoAction(CustomRoutedEventArgs.ActionE.Close);
            }
            DataContext = vmReport;
        }
    }
}
