/*
 * Hosts a settings page where a tree on the left picks the sub-view shown in the content area.
 * Initialize must run first: it stores the shared settings view model, seeds a correction view
 * model, shows the Common page and adds one branch per stored instrument correction under
 * Instruments > Channel corrections. Selecting a node either picks a fixed page by its header text
 * or, when the node carries TreeItemContextData, opens a correction editor for a saved file or for
 * a new model. The selected field remembers the last page key, so selecting the same page again
 * does not rebuild its view.
 */
using PIDLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace EldeTra.MVVM.Settings
{
    public partial class SettingsView : UserControl
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared with the Common and T12 pages; set only by Initialize.
        /// </summary>
        private VMSettings vmSettings;
        /// <summary>
        /// Replaced on every correction selection; Initialize seeds it so LoadModel can be called
        /// on it before any correction node has been opened.
        /// </summary>
        private VMSettingsInstrumentCorrection vmSettingsInstrumentCorrection;
        /// <summary>
        /// Key of the page currently shown, compared in UpdateSubDialog to skip rebuilding; it is
        /// set to the instrument label when a correction node is opened.
        /// </summary>
        private string selected;

        public SettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialization-Method called after creating
        /// </summary>
        /// <param name="viewModel"></param>
        public void Initialize(VMSettings viewModel)
        {
            vmSettings = viewModel;
            vmSettingsInstrumentCorrection = new VMSettingsInstrumentCorrection(this, null, false);
            // Clearing selected before the first call means the Common page is always created
            // rather than skipped.
            selected = string.Empty;
            UpdateSubDialog("Common");
            // The tree is filled after the first page is shown; the top-level nodes must already
            // exist, because the builder never adds items at the root.
            UpdateTreeItems();
        }

        #region TreeView

        /// <summary>
        ///  Remove subItems    
        /// </summary>
        /// <param name="headers"></param>
        /// <param name="removeParentIfEmpty">if true remove parent if empty</param>
        /// <param name="removeUntilParent">remove till parent</param>
        public void RemoveItem(string[] headers, bool removeParentIfEmpty, string removeUntilParent)
        {
            // headers is the path from the root, for example {"Instruments", "Channel
            // corrections", type, sn, key}.
            TreeViewItem item = FindItem(treeViewOverview.Items, headers, 0);
            TreeViewItem parentItem = item.Parent as TreeViewItem;
            parentItem.Items.Remove(item);
            // Walks up one level per pass and removes each ancestor left without children; an
            // ancestor that still has children is kept, but the walk goes on above it. Example:
            // removing a key with removeUntilParent "Channel corrections" removes the SN node if
            // it is empty, then the type node if it is empty, and stops once the parent header is
            // "Channel corrections".
            while (removeParentIfEmpty && parentItem.Header.ToString() != removeUntilParent)
            {
                item = parentItem;
                parentItem = item.Parent as TreeViewItem;
                if (item.Items.Count == 0) {
                    parentItem.Items.Remove(item);
                }
            }
        }

        /// <summary>
        /// Searches subitem    
        /// </summary>
        /// <param name="items"></param>
        /// <param name="headers"></param>
        /// <param name="idxHeader"></param>
        /// <returns></returns>
        public TreeViewItem FindItem(ItemCollection items , string[] headers, int idxHeader)
        {
            // Only the first sibling whose header matches is followed; if a deeper level has no
            // match, the result is null and other siblings are not tried.
            foreach (TreeViewItem itemOverview in items)
            {
                if (itemOverview.Header.ToString() == headers[idxHeader])
                {
                    idxHeader++;
                    // Example: with three headers, a match at index 2 makes idxHeader 3, so that
                    // node is returned.
                    if (idxHeader < headers.Count())
                    {
                        return FindItem(itemOverview.Items, headers, idxHeader);
                    }
                    else
                    {
                        return itemOverview;
                    }

                }
            }
            return null;
        }

        public void UpdateTreeItems()
        {
            // Any exception ends the loop silently, leaving the tree with the branches added so
            // far.
            try
            {
                // Each stored correction yields up to three nodes (instrument type, serial number,
                // key), each tagged with a model filled only to its own depth.
                foreach (MSettingsInstrumentCorrection mic in MGeckoSettings.Instance.MSettingsData.InstrumentCorrection.Corrections)
                {
                    MSettingsInstrumentCorrection mInstrument = new MSettingsInstrumentCorrection(mic.InstrumentType);
                    MSettingsInstrumentCorrection mInstrumentSNs = new MSettingsInstrumentCorrection(mic.InstrumentType, mic.SN);
                    MSettingsInstrumentCorrection mInstrumentSNKey = new MSettingsInstrumentCorrection(mic.InstrumentType, mic.SN, mic.Key);

                    TreeItemContextData data1 = new TreeItemContextData(TreeItemContextData.TreeItemType.InstrumentsCorrections, mic.InstrumentType, null, mInstrument);
                    TreeItemContextData data2 = new TreeItemContextData(TreeItemContextData.TreeItemType.InstrumentsCorrections, mic.InstrumentType, null, mInstrumentSNs);
                    TreeItemContextData data3 = new TreeItemContextData(TreeItemContextData.TreeItemType.InstrumentsCorrections, mic.InstrumentType, null, mInstrumentSNKey);
                        
                    // The three calls run in this order so that each level is created with its own
                    // context; a node that already exists keeps the context it was first given.
                    UpdateTreeItems(treeViewOverview.Items, new List<string>() { "Instruments", "Channel corrections", mic.InstrumentType }, data1);
                    UpdateTreeItems(treeViewOverview.Items, new List<string>() { "Instruments", "Channel corrections", mic.InstrumentType, mic.SN}, data2);
                    UpdateTreeItems(treeViewOverview.Items, new List<string>() { "Instruments", "Channel corrections", mic.InstrumentType, mic.SN, mic.Key }, data3);
                }
            }
            catch (Exception ex) {}
       }

        private TreeViewItem UpdateTreeItems(ItemCollection items, List<string> names, object dataContext)
        {
            // Starting with no parent means a missing top-level header adds nothing.
            return UpdateTreeItems(null, items, names, dataContext);
        }

        /// <summary>
        /// Erzeugt neue Einträge
        /// </summary>
        /// <param name="parentItem"></param>
        /// <param name="items"></param>
        /// <param name="names">list of names containing parents (unkown count)</param>
        /// <param name="dataContext">data context for tree item</param>
        private TreeViewItem UpdateTreeItems(TreeViewItem parentItem, ItemCollection items, List<string> names, object dataContext)
        {
            if (items == null) {
                return null;
            }

            bool found = false;
            TreeViewItem item = null;
            foreach (TreeViewItem i in items)
            {
                // Compares the first remaining name with each header at this level, exactly and
                // case-sensitively.
                if (string.Compare(i.Header.ToString(), names.ElementAt(0)) == 0)
                {
                    found = true;
                    item = i;
                    break;
                }
            }

            if (found)
            {
                // names is consumed as the walk goes down, so every call needs a fresh list.
                names.Remove(names.ElementAt(0));
                if (names.Count == 0) {
                    return item;
                }
                // The recursive result is dropped; the caller gets the node matched at this level.
                UpdateTreeItems(item, item.Items, names, dataContext);
            }
            else if (parentItem != null)
            {
                // All remaining names are added as a chain, each nested in the previous one; every
                // new node gets the same dataContext and is expanded and scrolled into view, and
                // the deepest one is returned.
                foreach (string p in names)
                {
                    TreeViewItem newItem = new TreeViewItem();
                    newItem.Header = p;
                    parentItem.Items.Add(newItem);
                    parentItem = newItem;
                    newItem.IsExpanded = true;
                    newItem.BringIntoView();
                    item = parentItem;
                    item.DataContext = dataContext;
                }
            }
            return item;
        }

        /// <summary>
        /// Select defined Correction-Item
        /// </summary>
        /// <param name="instrumentType"></param>
        /// <param name="sn"></param>
        /// <param name="key"></param>
        public void SelectCorrection(string instrumentType, string sn, string key)
        {
            // Setting IsSelected raises SelectedItemChanged, which opens the editor for that
            // correction; nothing happens if the path is not in the tree.
            var item = FindItem(this.treeViewOverview.Items, new string[] { "Instruments", "Channel corrections", instrumentType, sn, key }, 0);
            if (item != null) {
                item.IsSelected = true;
            }
        }

        #endregion

        /// <summary>
        /// UI: Event-Callback if tree item selected Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeViewOverview_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A null new value also returns here.
            if (!(e.NewValue is TreeViewItem)) {
                return;
            }

            // Nodes built by UpdateTreeItems carry TreeItemContextData; nodes without a context
            // are routed by their header text.
            if ((e.NewValue as TreeViewItem).DataContext != null)
            {
                // tree item based on context
                TreeItemContextData ctxData = (e.NewValue as TreeViewItem).DataContext as TreeItemContextData;
                // A context node of any other item type changes nothing.
                if (ctxData.ItemType == TreeItemContextData.TreeItemType.InstrumentsCorrections)
                {
                    MSettingsInstrumentCorrection m = ctxData.M as MSettingsInstrumentCorrection;

                    // A model with type, SN and key all set is read from its correction file; a
                    // type-level or SN-level node goes to the branch below instead.
                    if (!string.IsNullOrEmpty(m.InstrumentType) && !string.IsNullOrEmpty(m.SN) && !string.IsNullOrEmpty(m.Key))
                    {
                        // receive mvvm by reading correction file
                        MSettingsInstrumentCorrection model = vmSettingsInstrumentCorrection.LoadModel(MSettingsInstrumentCorrection.GetFullPath(m.InstrumentType, m.SN, m.Key));
                        vmSettingsInstrumentCorrection = new VMSettingsInstrumentCorrection(this, model, true);
                    }
                    else
                    {
                        // new model
                        vmSettingsInstrumentCorrection = new VMSettingsInstrumentCorrection(this, MSettingsInstrumentCorrection.Clone(ctxData.M as MSettingsInstrumentCorrection), false);
                        // The new view model wraps Clone of the context model, is built with
                        // false, and starts out marked as edited.
                        vmSettingsInstrumentCorrection.IsEdited = true;
                    }

                    // The label becomes the selected key, so a later click on Channel corrections
                    // starts a fresh correction unless the label is that same text.
                    var title = vmSettingsInstrumentCorrection.SelectedInstrumentType != null ? vmSettingsInstrumentCorrection.SelectedInstrumentType.Label : string.Empty;
                    UpdateSubDialog(new SettingsInstrumentCorrectionView(vmSettingsInstrumentCorrection), title);
                    return;
                }

            }
            else
            {
                // tree item 
                UpdateSubDialog((e.NewValue as TreeViewItem).Header.ToString());
            }
        }

        /// <summary>
        /// Resets Sub-Dialog based on Tree-Item selected
        /// </summary>
        /// <param name="newSelected"></param>
        private void UpdateSubDialog(string newSelected)
        {
            if (newSelected == null) {
                return;
            }

            switch (newSelected)
            {
                case "Common":
                case "Environment":
                    // Common and Environment share one SettingsCommonView; switching between them
                    // keeps the existing view and leaves selected unchanged.
                    if (selected != "Common" && selected != "Environment")
                    {
                        UpdateSubDialog(new SettingsCommonView(vmSettings), newSelected);
                    }
                    break;

                case "Instruments":
                case "General":
                    // Only General is checked, so selecting Instruments again rebuilds the view,
                    // while moving from General to Instruments keeps it and leaves selected as
                    // General.
                    if (selected != "General")
                    {
                        UpdateSubDialog(new VSettingsInstrumentGeneral(), newSelected);
                    }
                    break;

                case "Channel corrections":
                    // A fresh, empty correction is created when coming from any page other than
                    // "Channel corrections".
                    if (selected != "Channel corrections")
                    {
                        MSettingsInstrumentCorrection model = new MSettingsInstrumentCorrection();
                        vmSettingsInstrumentCorrection = new VMSettingsInstrumentCorrection(this, model, false);
                        vmSettingsInstrumentCorrection.IsEdited = true;
                        UpdateSubDialog(new SettingsInstrumentCorrectionView(vmSettingsInstrumentCorrection), newSelected);
                    }
                    break;

                case "T12":
                    // The T12 page is built only when T12 is not already shown, and it shares
                    // vmSettings with the Common page.
                    if (selected != "T12")
                    {
                        UpdateSubDialog(new SettingsT12View(vmSettings), newSelected);
                    }
                    break;

                default:
                    // Any other header clears the content area and resets selected to empty, so
                    // the next named page is always rebuilt.
                    UpdateSubDialog(null, string.Empty);
                    break;

            }
        }

        private void UpdateSubDialog(object view, string selectedItem)
        {
            CC.Content = view;
            // UpdateLayout forces an immediate layout pass, so the new content is measured and
            // arranged before the method returns.
            dockPanelSub.UpdateLayout();

            // save selected for later check
            selected = selectedItem;
        }
    }
}
