/*
 * Dialog window that hosts the file storage user controls. Its constructor shows the requested
 * controls through its view model and passes geckoMiniTerm on to the PF20 panel's view model.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ScriptNRunLib;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    /// <summary>
    /// Interaction logic for VFileStorage.xaml
    /// </summary>
    public partial class VFileStorage : Window
    {
        private VFileStorage()
        {
            InitializeComponent();
        }

        public VFileStorage(List<UserControlsE> userControlsToShow, Gecko4ScriptNRun geckoMiniTerm)
        {
            InitializeComponent();
            var vm = new VMFileStorage();
            DataContext = vm;
            vm.ShowUC(userControlsToShow);
            GetViewModel().GeckoMiniTerm = geckoMiniTerm;
        }

        public IVMFileStorageBase GetViewModel()
        {
            // Always returns the PF20 panel's view model, whatever list was passed to the
            // constructor.
            return ControlFileStoragePF20.GetViewModel();
        }
    }
}
