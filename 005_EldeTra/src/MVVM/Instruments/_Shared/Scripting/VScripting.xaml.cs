/*
 * Loads the window's XAML layout; the second constructor also makes the supplied view model the
 * bindings' data source.
 */
using System.Windows;

namespace EldeTra.MVVM.Instruments._Shared.Scripting
{
  /// <summary>
  /// Interaktionslogik für VScripting.xaml
  /// </summary>
  public partial class VScripting : Window
  {
    /// <summary>
    /// Leaves DataContext unset, so bindings have no source until one is assigned.
    /// </summary>
    public VScripting()
    {
      InitializeComponent();
    }

    public VScripting(VMScripting viewModel)
    {
      InitializeComponent();
      DataContext = viewModel;
    }
  }
}
