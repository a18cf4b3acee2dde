using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Settings
{
    /// <summary>
    /// A page of the settings that shows one section of the settings in a property grid. Apply
    /// saves the settings; Discard reads the saved settings back.
    /// </summary>
    public abstract class SettingsPropertyPage : UserControl
    {
        private readonly WpfPropertyGrid _propertyGrid = new WpfPropertyGrid();

        protected SettingsPropertyPage()
        {
            StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button discard = new Button() { Content = "Discard", Margin = new Thickness(5), MinWidth = 75 };
            discard.Click += (sender, e) => { MGeckoSettings.Instance.Deserialize(); ShowSection(); };
            Button apply = new Button() { Content = "Apply", Margin = new Thickness(5), MinWidth = 75 };
            apply.Click += (sender, e) => MGeckoSettings.Instance.Serialize();
            buttons.Children.Add(discard);
            buttons.Children.Add(apply);
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(_propertyGrid);
            Content = panel;
        }

        /// <summary>
        /// The section of the settings this page shows.
        /// </summary>
        protected abstract object GetSection();

        protected void ShowSection()
        {
            _propertyGrid.SelectedObject = GetSection();
        }
    }

    /// <summary>
    /// View model of the settings of all instruments (their user units).
    /// </summary>
    public class VmSettingsInstrumentGeneral
    {
        public MSettingsData.InstrumentsGeneralParameters InstrumentsGeneral
        {
            get
            {
                return MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral;
            }
        }
    }

    /// <summary>
    /// Settings of all instruments (their user units).
    /// </summary>
    public class VSettingsInstrumentGeneral : SettingsPropertyPage
    {
        private readonly VmSettingsInstrumentGeneral _viewModel = new VmSettingsInstrumentGeneral();

        public VSettingsInstrumentGeneral()
        {
            ShowSection();
        }

        protected override object GetSection()
        {
            return _viewModel.InstrumentsGeneral;
        }
    }

    /// <summary>
    /// Settings of the T12 instruments.
    /// </summary>
    public class SettingsT12View : SettingsPropertyPage
    {
        public SettingsT12View(VMSettings viewModel)
        {
            ShowSection();
        }

        protected override object GetSection()
        {
            return MGeckoSettings.Instance.MSettingsData.T12;
        }
    }
}
