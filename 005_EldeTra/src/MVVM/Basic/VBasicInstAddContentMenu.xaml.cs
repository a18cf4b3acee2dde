/*
 * Code-behind for the add-content menu control. It sets a new VMBasicInstAddContentMenu built from
 * the reader, the optional tree and the handlers as the DataContext. A button opens the reader's
 * settings dialog and, once the user confirms, keeps the key list and the file on disk in step.
 */
using EldeTra.MVVM.Settings;
using DRASATIX.WPF.Tools.Command;
using PCLTools.Navigation;
using System;
using System.Windows.Controls;

namespace EldeTra.MVVM.Basic
{
    public partial class AddContentMenu : UserControl
    {
        private readonly MBasicInstrumentReader _reader;
        public AddContentMenu(InstrumentView baseView, MBasicInstrumentReader reader, TreeNode<NaviItemBase> tree = null, Action<NaviItem.ReasonE, Object, Type> preActionHandler = null, Action<NaviItem.ReasonE, Object, Type> postActionHandler = null)
        {
            InitializeComponent();
            _reader = reader;
            DataContext = new VMBasicInstAddContentMenu(_reader, tree, preActionHandler, postActionHandler);
        }
        public void HidePopup()
        {

        }
        private void ButtonSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            VMBasicInstrumentSettings vm = new VMBasicInstrumentSettings(_reader.Settings);
            VBasicInstrumentSettings v = new VBasicInstrumentSettings(vm);
            v.ShowDialog();
            // Only a confirmed dialog applies changes. The value key list is refreshed before the
            // settings are saved.
            if (v.DialogResult == true)
            {
                //Update value keys
                _reader.DV.UpdateKeyList();
                //Save settings to disk
                _reader.Settings.Save(true);
            }
        }
    }
}
