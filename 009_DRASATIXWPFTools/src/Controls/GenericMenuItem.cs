/*
 * Builds a bindable menu tree from a navigation tree and can flatten it back into a single list.
 * SetupMenuOptions numbers each top-level node and hands it to SetupMenuOptionsRecursive, which
 * skips hidden nodes together with their whole subtree, copies each node's reason, activation,
 * payload and type into a DataObject, and gives every entry the same command. Each entry is added
 * to its parent's collection only after its own children are built. Setters raise change
 * notifications so bound menus refresh.
 */
using DRASATIX.WPF.Tools.Command;
using PCLTools.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace DRASATIX.WPF.Tools.Controls
{
    public class GenericMenuItem : ObservableClass
    {
        /// <summary>
        /// Placeholder text, kept only until the constructor assigns the real caption.
        /// </summary>
        private string _text = "Invalid";
        private RelayCommand<DataObject> _command;
        private DataObject _data ;

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }

        public ObservableCollection<GenericMenuItem> Children { get; private set; }

        public RelayCommand<DataObject> Command
        {
            get { return _command; }
            set
            {
                _command = value;
                RaisePropertyChanged("Command");
            }
        }

        public DataObject Data
        {
            get { return _data; }
            set { _data = value;
                RaisePropertyChanged("Data");
            }
        }

        public GenericMenuItem(string item, DataObject data)
        {
            Text = item;
            Data = data;
            Children = new ObservableCollection<GenericMenuItem>();
        }

        public override string ToString()
        {
            return Text;
        }

        /// <summary>
        /// Returns a new collection in pre-order, with each item followed by all its descendants;
        /// an empty input still yields an empty, non-null collection because Flatten creates it on
        /// first entry.
        /// </summary>
        public static ObservableCollection<GenericMenuItem> ToFlatList(ObservableCollection<GenericMenuItem> hierarchicalList)
        {
            ObservableCollection<GenericMenuItem> flatList = null;
            Flatten(hierarchicalList, ref flatList);
            return flatList;
        }

        private static void Flatten(ObservableCollection<GenericMenuItem> root, ref ObservableCollection<GenericMenuItem> flatList)
        {
            if (flatList == null)
                flatList = new ObservableCollection<GenericMenuItem>();

            foreach (var item in root)
            {
                flatList.Add(item);
                Flatten(item.Children, ref flatList);
            }
        }

        public class DataObject
        {
            public Enum Reason { get; set; }
            /// <summary>
            /// Only the Enabled activation enables the item; any other activation, Hidden included,
            /// disables it.
            /// </summary>
            public bool Enabled => (Activation == NaviItemBase.ActivationE.Enabled);
            /// <summary>
            /// Only Hidden collapses to Visibility.Hidden, so a disabled item is still shown.
            /// </summary>
            public Visibility Visibility => (Activation == NaviItemBase.ActivationE.Hidden) ? Visibility.Hidden : Visibility.Visible;
            public NaviItemBase.ActivationE Activation { get; set; }
            public object Data { get; set; }
            public Type DataType { get; set; }
        }

        public static void SetupMenuOptions(ObservableCollection<GenericMenuItem> menu, TreeNode<NaviItemBase> root, RelayCommand<DataObject> command, bool showIndex = false)
        {
            int index = 0;
            foreach (var node in root.Children)
            {
                // The index grows before the call, so a hidden node still uses up its number. With
                // three children where the second is hidden, the third is shown as "03-".
                if (showIndex) index++;
                SetupMenuOptionsRecursive(menu, node, command, index, "");
            }
        }

        public static void SetupMenuOptionsRecursive(ObservableCollection<GenericMenuItem> menu, TreeNode<NaviItemBase> node, RelayCommand<DataObject> command, int index, string prefix)
        {
            int childIndex = 0;
            // Format is two digits with zero padding: a prefix "01-" plus index 2 gives "01-02-".
            // With index 0, as when showIndex is false, childIndex also stays 0, so no level gets
            // a prefix.
            if (index > 0) prefix += $"{index,2:D2}-";

            var naviItem = node.Data;
            if (naviItem.Activation == NaviItemBase.ActivationE.Hidden) return;
            // The Command initializer runs after the constructor, so Text and Data are set before
            // Command.
            GenericMenuItem gmi = new GenericMenuItem(prefix + naviItem.Text, new DataObject() {Reason = naviItem.Reason, Activation = naviItem.Activation, Data = naviItem.Data, DataType = naviItem.DataType}){ Command = command };
            foreach (var child in node.Children)
            {
                if (index > 0) childIndex++;
                SetupMenuOptionsRecursive(gmi.Children, child, command, childIndex, prefix);
            }
            menu.Add(gmi);
        }
    }
}
