/*
 * View model that turns an MBasicInstMenu tree into bindable menu items and sends clicks back to
 * the model. Each constructor first creates the node-selected command, then gets a model, then
 * builds MenuOptions from the model's tree with that command. Every click therefore arrives in
 * OnNodeSelected, which opens MiniTerm itself and then forwards to HandleCommand. The reader-based
 * constructor also subscribes to the reader's rename event to edit item labels in place.
 */
using EldeTra.Core;
using EldeTra.instruments;
using EldeTra.MVVM.Instruments._Shared.MiniTerm;
using EldeTra.MVVM.MiniTerm;
using EldeTra.MVVM.Settings;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Controls;
using PCLTools.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EldeTra.MVVM.Basic
{

    public class VMBasicInstAddContentMenu : ObservableClass
    {
        private MBasicInstMenu _model;
        public MBasicInstMenu Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }
        #region MENU
        /// <summary>
        /// Read when the constructors build the menu items. At that point it still has its default,
        /// false.
        /// </summary>
        public bool ShowTreeIndex { get; set; }
        public RelayCommand<GenericMenuItem.DataObject> RelayCommandNodeSelected { get; set; }
        private ObservableCollection<GenericMenuItem> _menuOptions = new ObservableCollection<GenericMenuItem>();
        /// <summary>
        /// Builds a model with no reader and no event subscription, so reader commands do nothing.
        /// </summary>
        private VMBasicInstAddContentMenu()
        {
            RelayCommandNodeSelected = new RelayCommand<GenericMenuItem.DataObject>(OnNodeSelected);
            _model = new MBasicInstMenu(null);
            GenericMenuItem.SetupMenuOptions(MenuOptions, _model.NavigationTree, RelayCommandNodeSelected, ShowTreeIndex);
        }
        public VMBasicInstAddContentMenu(MBasicInstrumentReader reader, TreeNode<NaviItemBase> tree = null, Action<NaviItem.ReasonE, Object, Type> preActionHandler = null, Action<NaviItem.ReasonE, Object, Type> postActionHandler = null)
        {
            RelayCommandNodeSelected = new RelayCommand<GenericMenuItem.DataObject>(OnNodeSelected);
            _model = new MBasicInstMenu(reader, tree, preActionHandler, postActionHandler);
            GenericMenuItem.SetupMenuOptions(MenuOptions, _model.NavigationTree, RelayCommandNodeSelected, ShowTreeIndex);
            // The reader is dereferenced here, so this constructor needs a non-null reader.
            reader.NavigationTreeTextChangedEvent += Reader_NavigationTreeTextChangedEvent;
        }
        /// <summary>
        /// Renames at most one item: the first in the flattened list that matches OldText under the
        /// chosen option. The whole label is replaced, not just the matched part. Example: OldText
        /// "Load" with StartWith turns "Load channel settings" into NewText. Unmatched text or an
        /// unknown option changes nothing.
        /// </summary>
        private void Reader_NavigationTreeTextChangedEvent(object sender, MBasicInstrumentReader.NavigationTreeTextChangedArgs e)
        {
            ObservableCollection<GenericMenuItem> flat = GenericMenuItem.ToFlatList(MenuOptions);
            GenericMenuItem itemToChange = null;
            if (e.Option == MBasicInstrumentReader.NavigationTreeTextChangedArgs.OptionE.StartWith)
            {
                itemToChange = flat.FirstOrDefault(i => i.Text.StartsWith(e.OldText));
            }
            else if (e.Option == MBasicInstrumentReader.NavigationTreeTextChangedArgs.OptionE.EndsWith)
            {
                itemToChange = flat.FirstOrDefault(i => i.Text.EndsWith(e.OldText));
            }
            else if (e.Option == MBasicInstrumentReader.NavigationTreeTextChangedArgs.OptionE.Contains)
            {
                itemToChange = flat.FirstOrDefault(i => i.Text.Contains(e.OldText));
            }
            else if (e.Option == MBasicInstrumentReader.NavigationTreeTextChangedArgs.OptionE.Equals)
            {
                itemToChange = flat.FirstOrDefault(i => i.Text == e.OldText);
            }
            if (itemToChange != null)
            {
                itemToChange.Text = e.NewText;
            }
        }
        /// <summary>
        /// Wraps an existing model and, unlike the other constructors, refreshes every channel slot
        /// at once.
        /// </summary>
        public VMBasicInstAddContentMenu(MBasicInstMenu model)
        {
            RelayCommandNodeSelected = new RelayCommand<GenericMenuItem.DataObject>(OnNodeSelected);
            _model = model;
            GenericMenuItem.SetupMenuOptions(MenuOptions, _model.NavigationTree, RelayCommandNodeSelected, ShowTreeIndex);
            UpdateAvailableChannels();
        }
        private void OnNodeSelected(GenericMenuItem.DataObject data)
        {
            System.Console.WriteLine("OnNodeSelected");
            // MiniTerm gets a script runner built from the reader, the host and the settings, plus
            // a command list from the reader's communication key. Reader must therefore be
            // non-null for this item.
            if ((NaviItem.ReasonE)data.Reason == NaviItem.ReasonE.OnMiniTerm)
            {
                ScriptNRunLib.Gecko4ScriptNRun ts = new ScriptNRunLib.Gecko4ScriptNRun(_model.Reader, Controller.Instance.Host, MGeckoSettings.Instance);
                List<EldeTra.MVVM.Instruments._Shared.MiniTerm.MMiniTermCommands.Command> pcl = InstrumentCommunications.GetCommands(_model.Reader.ConcreteComm.Communication.Key, true);
                VMMiniTerm vmMiniterm = new VMMiniTerm(ts, pcl);
                vmMiniterm.ShowMiniTerm();
            }
            // Every selection, MiniTerm included, is forwarded so that the model and its pre- and
            // post-handlers run.
            _model.HandleCommand((NaviItem.ReasonE)data.Reason, data.Data, data.DataType);
        }
        public ObservableCollection<GenericMenuItem> MenuOptions
        {
            get { return _menuOptions; }
            set
            {
                _menuOptions = value;
                RaisePropertyChanged("MenuOptions");
            }
        }
        #endregion
        /// <summary>
        /// Re-filters each slot by its category. The model only reassigns properties of existing
        /// slots, so the collection being looped over is not altered.
        /// </summary>
        private void UpdateAvailableChannels()
        {
            foreach (MBasicInstMenu.Selected kvp in _model.SelectedChannels)
            {
                _model.UpdateAvailableChannels(kvp.AvailableChannels, kvp.Title, kvp.Channel);
            }
        }
    }
}
