/*
 * Hosts a settings view whose Vm setter makes the view model the data context and preselects both
 * pressure boxes and the temperature box from its current selection. Okay ends the host dialog
 * with a true result, while Cancel closes the window without one.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Virtual.Type1;

/// <summary>
/// Interaction logic for VVirtualType1Settings.xaml
/// </summary>
public partial class VVirtualType1Settings : UserControl
{
    private VMVirtualType1Settings _vm;

    public VVirtualType1Settings()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The value must not be null, because the setter reads its key lists and Selected entries
    /// right away.
    /// </summary>
    public VMVirtualType1Settings Vm
    {
        get
        {
            return this._vm;
        }

        set
        {
            this._vm = value;
            this.DataContext = value;

            // An entry matches only when instrument, serial and key all equal the selected
            // pressure's, and the first such entry gives the index.
            this.ComboBoxPressure1.SelectedIndex = this._vm.PressureKeyList.IndexOf(this._vm.PressureKeyList.FirstOrDefault(x => x.Instrument == this._vm.Selected.Pressure1.Instrument && x.Serial == this._vm.Selected.Pressure1.Serial && x.Key == this._vm.Selected.Pressure1.Key));
            this.ComboBoxPressure2.SelectedIndex = this._vm.PressureKeyList.IndexOf(this._vm.PressureKeyList.FirstOrDefault(x => x.Instrument == this._vm.Selected.Pressure2.Instrument && x.Serial == this._vm.Selected.Pressure2.Serial && x.Key == this._vm.Selected.Pressure2.Key));
            this.ComboBoxTemperature.SelectedIndex = this._vm.TemperatureKeyList.IndexOf(this._vm.TemperatureKeyList.FirstOrDefault(x => x.Instrument == this._vm.Selected.Temperature.Instrument && x.Serial == this._vm.Selected.Temperature.Serial && x.Key == this._vm.Selected.Temperature.Key));

        }
    }

    private void ButtonOkay_Click(object sender, RoutedEventArgs e)
    {
        // Okay closes the host dialog with a true result, so its caller applies the selection;
        // Cancel only closes it.
        var window = Window.GetWindow(this);
        if (window != null)
        {
            window.DialogResult = true;
        }
    }

    private void ButtonCancel_Click(object sender, RoutedEventArgs e)
    {
        this.CloseWindow();
    }

    private void CloseWindow()
    {
        var window = Window.GetWindow(this);
        // GetWindow returns null when the control is not inside a window, and Close is skipped in
        // that case.
        window?.Close();
    }
}
