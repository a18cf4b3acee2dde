/*
 * Code-behind for a WPF user control that loads its XAML and, when built with a VMActionBase,
 * binds that view model as its data context.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using View = EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    /// <summary>
    /// Interaction logic for VUCAction.xaml
    /// </summary>
    public partial class VUCAction : UserControl
    {
        #region ctor/dtor
        /// <summary>
        /// XAML markup can only create the control through this parameterless constructor.
        /// </summary>
        public VUCAction()
        {
            InitializeComponent();
        }
        public VUCAction(VMActionBase viewModel)
        {
            InitializeComponent();
            // An explicit assignment replaces the DataContext the control would otherwise inherit
            // from its host.
            DataContext = viewModel;
        }
        #endregion  // ctor/dtor
    }
}
