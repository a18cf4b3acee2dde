/*
 * Code-behind for a user control that sets its DataContext to a parameter-access view model,
 * building a default one from the reader when none is passed.
 */
using GalaSoft.MvvmLight;
using EldeTra.MVVM.Basic;
using System.Windows.Controls;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess
{
    /// <summary>
    /// Interaktionslogik für UCParamAccess.xaml
    /// </summary>
    public partial class UCParamAccess : UserControl
    {
        public UCParamAccess(MBasicInstrumentReader reader, VMParamAccess viewModel = null)
        {
            InitializeComponent();

            // When a view model is supplied, the reader is not used at all.
            if (viewModel == null)
            {
                viewModel = new VMParamAccess(new MParamAccess(reader, true));
            }

            DataContext = viewModel;
        }
    }
}
