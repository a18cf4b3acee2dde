/*
 * Code-behind for the panel that shows one instrument reader. It keeps the owning
 * MBasicInstrumentReader and makes that reader's DV object the DataContext, and the button, mouse
 * and context-menu handlers forward to methods on that DV. Three ItemsControl sections start at
 * zero height and only gain size when AddContent places a control in them. Right-clicking an
 * element named Unit builds a context menu of the units in that value's category, with the
 * currently stored global unit disabled. Choosing an entry sets it as the global user unit and
 * asks the controller to update user units.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EldeTra.MVVM.Instruments.Basic;
using EldeTra.MVVM.Settings;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using static DRASATIX.WPF.Tools.Physics.Physics;
using NLog;

namespace EldeTra.MVVM.Basic
{
    /// <summary>
    /// Interaktionslogik für InstrumentView.xaml
    /// </summary>
    public partial class InstrumentView : UserControl
    {
        #region Settings

        private readonly MBasicInstrumentReader owner;
        private VmSettingsInstrumentGeneral _vmx;

        #endregion

        #region Logger

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Construction and Initialisation

        /// <summary>
        /// Keeps the reader so the handlers can reach its DV later. _basic must not be null, since
        /// its DV is read at once.
        /// </summary>
        public InstrumentView(MBasicInstrumentReader _basic)
        {
            InitializeComponent();
            owner = _basic;
            DataContext = _basic.DV;

            _vmx = new VmSettingsInstrumentGeneral();

            // Zero height and no background keep all three sections invisible until AddContent
            // gives one a size.
            Section1.Height = 0;
            Section1.Background = null;
            Section2.Height = 0;
            Section2.Background = null;
            Section3.Height = 0;
            Section3.Background = null;
        }

        #endregion

        public enum ContentSection
        {
            Section1 = 0,
            Section2 = 1,
            Section3 = 2
        }

        /// <summary>
        /// Replaces any content already in the section.
        /// </summary>
        public void AddContent(ContentSection section, Control control)
        {
            AddContent(section, control, true);
        }

        public void AddContent(ContentSection section, Control control, bool clear)
        {
            ItemsControl c;

            switch (section)
            {
                case ContentSection.Section1: c = Section1; break;
                case ContentSection.Section2: c = Section2; break;
                case ContentSection.Section3: c = Section3; break;
                // A value outside the three named sections, possible through a cast, leaves the
                // view unchanged.
                default: return;
            }

            if(clear)
                c.Items.Clear();
            c.Items.Add(control);
            // The section takes the added control's Width and Height. A control with unset size
            // reports NaN, which returns the section to automatic sizing. After an append with
            // clear false, the size follows only the latest control.
            c.Width = control.Width;
            c.Height = control.Height;
        }

        #region Button Click Events

        private void Btn_Filter_Click(object sender, RoutedEventArgs e)
        {
            owner.DV.FilterValues();
        }

        private void Btn_Expand_Click(object sender, RoutedEventArgs e)
        {
            owner.DV.ExpandValues();
        }

        #endregion

        private void large_line_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The sender's DataContext is expected to be the row's ReadValuesSingleLine. If
                // the sender is not a FrameworkElement, the resulting exception is swallowed. A
                // DataContext of another type reaches LargeViewRemove as null.
                var line = (sender as FrameworkElement).DataContext as ReadValuesSingleLine;
                owner.DV.LargeViewRemove(line);
            }
            catch (Exception)
            {
            }
        }

        private void ic_ports_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {

                var src = e.Source as FrameworkElement;
                if (src != null)
                {
                    // A right-click on the unit field returns here, leaving it to
                    // StackPanel_MouseRightButtonUp instead of adding the row to the large view.
                    if (src.Name == @"Unit") return;
                }

                var line = (sender as FrameworkElement).DataContext as ReadValuesSingleLine;
                owner.DV.LargeViewAdd(line);

            }
            catch (Exception)
            {
            }
        }

        private void FilterImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            owner.DV.FilterOrUnfilter(false);
        }

        #region Event Handlers for Context Menu

        /// <summary>
        /// Collapse All ContextMenu
        /// </summary>
        private void MenuItem_Click_Collapse(object sender, RoutedEventArgs e)
        {
            owner.DV.Collapse();
        }

        /// <summary>
        /// Expand All ContextMenu
        /// </summary>
        private void MenuItem_Click_Expand(object sender, RoutedEventArgs e)
        {
            owner.DV.Expand();
        }

        /// <summary>
        /// Select all
        /// </summary>
        private void MenuItem_Click_SelectAll(object sender, RoutedEventArgs e)
        {
            owner.DV.SelectAll();
        }

        /// <summary>
        /// Uncheck all
        /// </summary>
        private void MenuItem_Click_UnselectAll(object sender, RoutedEventArgs e)
        {
            owner.DV.UnselectAll();
        }

        #endregion

        #region Units


        /// <summary>
        /// Rebuilds the menu from scratch on each call. UnitMan supplies the units of the category,
        /// and each becomes an item with its abbreviated name, the UnitE as DataContext and
        /// miUnit_Click attached. The unit stored in the matching InstrumentsGeneral setting is
        /// disabled. For Temperature with Celsius stored, the Celsius item is disabled and the
        /// others stay clickable. Categories other than the six handled leave the menu empty.
        /// </summary>
        private void SetupContextmenu(ContextMenu cm, Physics.CategoryE category, VmSettingsInstrumentGeneral vmx)
        {
            cm.Items.Clear();
            List<Physics.UnitE> u = UnitMan.Instance.GetUnits(category);

            if (category == Physics.CategoryE.Temperature)
            {
                foreach (var v in u)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = LanguageMan.Instance.GetAbbreviation(v.ToString());
                    if (MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral.TemperatureUnit == v) mi.IsEnabled = false;
                    mi.DataContext = v;
                        mi.Click += miUnit_Click;
                    cm.Items.Add(mi);
                }
            }
            else if (category == Physics.CategoryE.Pressure)
            {
                foreach (var v in u)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = LanguageMan.Instance.GetAbbreviation(v.ToString());
                    if (MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral.PressureUnit == v) mi.IsEnabled = false;
                    mi.DataContext = v;
                    mi.Click += miUnit_Click;
                    cm.Items.Add(mi);
                }
            }
            else if (category == Physics.CategoryE.Flow)
            {
                foreach (var v in u)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = LanguageMan.Instance.GetAbbreviation(v.ToString());
                    if (MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral.FlowUnit == v) mi.IsEnabled = false;
                    mi.DataContext = v;
                    mi.Click += miUnit_Click;
                    cm.Items.Add(mi);
                }
            }
            else if (category == Physics.CategoryE.AbsHumidity)
            {
                foreach (var v in u)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = LanguageMan.Instance.GetAbbreviation(v.ToString());
                    if (MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral.AbsHumidityUnit == v) mi.IsEnabled = false;
                    mi.DataContext = v;
                    mi.Click += miUnit_Click;
                    cm.Items.Add(mi);
                }
            }
            else if (category == Physics.CategoryE.Current)
            {
                foreach (var v in u)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = LanguageMan.Instance.GetAbbreviation(v.ToString());
                    if (MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral.CurrentUnit == v) mi.IsEnabled = false;
                    mi.DataContext = v;
                    mi.Click += miUnit_Click;
                    cm.Items.Add(mi);
                }
            }
            else if (category == Physics.CategoryE.Voltage)
            {
                foreach (var v in u)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = LanguageMan.Instance.GetAbbreviation(v.ToString());
                    if (MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral.VoltageUnit == v) mi.IsEnabled = false;
                    mi.DataContext = v;
                    mi.Click += miUnit_Click;
                    cm.Items.Add(mi);
                }
            }
        }

        private void StackPanel_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only an element named Unit reacts; right-clicks elsewhere pass through untouched.
            var src = e.Source as FrameworkElement;
            if (src != null)
            {
                if (src.Name == @"Unit")
                {
                    var sp = sender as StackPanel;
                    ReadValuesSingleLine line = sp.DataContext as ReadValuesSingleLine;
                    // The category comes from the row's current unit, so the menu offers units
                    // alongside whatever unit the row shows now.
                    var category = UnitMan.Instance.GetCategory(line.Unit);

                    // ignore for none category
                    if (category == Physics.CategoryE.Unknown) 
                    { 
                        // Marking the event handled stops further routing of this right-click, and
                        // the menu is not rebuilt for a value without a unit category.
                        e.Handled = true; 
                        return; 
                    }

                    // Rebuilt on every right-click, so the disabled entry matches the global
                    // setting at the time of the click.
                    SetupContextmenu(src.ContextMenu, category, _vmx);
                }
            }
        }

        private void miUnit_Click(object sender, RoutedEventArgs e)
        {
            // The DataContext set in SetupContextmenu holds the UnitE chosen by this item.
            Physics.UnitE u = (Physics.UnitE)(e.OriginalSource as MenuItem).DataContext;
            // The unit is stored under the "Global" scope, and then the controller is asked to
            // update user units.
            UnitMan.Instance.SetUserUnit(u, "Global");
            Core.Controller.Instance.UpdateUserUnits();
        }


        #endregion
    }
}
