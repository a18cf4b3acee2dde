/*
 * Code-behind for a WPF window that loads its XAML layout and, when given a VMActionBase, binds it
 * as the data context.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    /// <summary>
    /// Interaktionslogik für VAction.xaml
    /// </summary>
    public partial class VAction : Window
    {
        #region ctor/dtor
        public VAction()
        {
            InitializeComponent();
        }
        public VAction(VMActionBase viewModel)
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so XAML bindings resolve against this view
            // model.
            DataContext = viewModel;
        }
        #endregion  // ctor/dtor
    }
}
