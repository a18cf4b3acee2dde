/*
 * Holds the data for one settings tree item: its kind, its header text and two untyped object
 * references, Vm and M. The parameterless constructor gives Unknown, an empty header and null
 * references, and the other constructor sets all four values at once.
 */
namespace EldeTra.MVVM.Settings
{
    public class TreeItemContextData
    {
        public enum TreeItemType
        {
            Unknown,
            Common,
            CommonEnvironment,
            Instruments,
            InstrumentsCorrections,
            InstrumentsT12,
        }

        public TreeItemType ItemType { get; set; }
        public string Header { get; set; }
        public object Vm { get; set; }
        public object M { get; set; }
         
        public TreeItemContextData()
        {
            ItemType = TreeItemType.Unknown;
            Header = string.Empty;
            Vm = null;
            M = null;
        }

        public TreeItemContextData(TreeItemType itemType, string header, object vm, object m)
        {
            ItemType = itemType;
            Header = header;
            Vm = vm;
            M = m;
        }
    }
}
