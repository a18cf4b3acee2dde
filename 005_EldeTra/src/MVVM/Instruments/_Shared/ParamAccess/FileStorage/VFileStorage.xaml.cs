/*
 * Window that creates a VMFileStorage as its data context, switches on the requested storage
 * panels through it, and returns the data held by the ControlFileStoragePF20 element.
 */
using System.Collections.Generic;
using System.Windows;
using EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    /// <inheritdoc cref="Window" />
    /// <summary>
    ///     Interaction logic for
    ///     VFileStorage.xaml
    /// </summary>
    public partial class VFileStorage
    {
        VFileStorage()
        {
            InitializeComponent();
        }

        public VFileStorage(List<UserControlsE> userControlsToShow)
        {
            this.InitializeComponent();
            var vm = new VMFileStorage();
            this.DataContext = vm;
            vm.ShowUC(userControlsToShow);
        }

        /// <summary>
        /// Reads straight from ControlFileStoragePF20; the view model is not consulted.
        /// </summary>
        public IVMFileStorageBase GetData()
        {
            return ControlFileStoragePF20.GetData();
        }
    }
}
