using System.Collections.Generic;
using PCLTools.Navigation;

namespace EldeTra.MVVM.Basic
{
    public class NaviItem : PCLTools.Navigation.NaviItemBase
    {
        // note: changes to the enum must be aligned with EldeTra.Core.HelpEng.NaviItemReason in the help system.
        // do not change the numerical values!
        // the string serves as a unique description
        public enum ReasonE
        {
            Unknown = 0,
            OnChangeLabel = 1,
            OnLoad = 2,
            OnSave = 3,
            OnDisconnect = 4,
            OnNumOfSamplesAverageAndStdDev = 5,
            On1MinAverageAndStdDev = 6,
            On5MinAverageAndStdDev = 7,
            On10MinAverageAndStdDev = 8,
            On15MinAverageAndStdDev = 9,
            On30MinAverageAndStdDev = 10,
            On60MinAverageAndStdDev = 11,
            OnStepsChanged = 12,
            OnSettingsCommon = 13,
            OnSettingsChannels = 14,
            OnSelectSensors = 15,
            OnSettingsT12Options = 16,
            OnSettingsT12Probes = 17,
            OnUnitChanged = 18,
            OnOpenProfiler = 19,
            OnMiniTerm = 20,
            OnHelp = 21,
            OnSetReferences = 22,
            OnSelectAdditionalChannels = 23,
            OnUseFlowCorrection = 24,
            OnLanguageChanged = 25,
            OnLoadLatest = 26,
            OnLoadSerialDefault = 27,
            OnLoadInstrumentDefault = 28,
            OnSaveLatest = 29,
            OnSaveSerialDefault = 30,
            OnSaveInstrumentDefault = 31,
            OnShowChannelDetails = 32,
            OnReboot = 33,
            OnAmcOn = 34,
            OnAmcOff = 35,
            OnSetCoefficients = 36,
            OnStart = 37,
            OnStop = 38,
            OnOpenSmartDeviceDialog = 39,
            OnSettingsUserLevel = 40,
            OnEnableStandardChannels = 41,
            OnEnableAdvancedChannels = 42,
            OnEnableDebugChannels = 43,
            OnSaveConfig = 44,
            OnVDC = 45,
            OnVAC = 46,
            OnIDC = 47,
            OnIAC = 48,
            OnRangeLimited = 49,
            OnRangeUnlimited = 50
        }

        public NaviItem(string item, ReasonE reason = ReasonE.Unknown, ActivationE activation = ActivationE.Enabled, object data = null)
            : base(item, reason, activation, data)
        {
        }

        /// <summary>
        /// Shortcut for items that carry no reason and no data, only an activation mode.
        /// </summary>
        public NaviItem(string item, PCLTools.Navigation.NaviItemBase.ActivationE activation)
            : base(item, ReasonE.Unknown, activation, null)
        {
        }

        /// <summary>
        /// Method used to add a sub children to root node. 
        /// </summary>
        /// <param name="root">Tree Root node</param>
        /// <param name="topChild">Top level child</param>
        /// <param name="subChildren">NaviItem sub children</param>
        /// <param name="useASingleSubChildAsTopChild">Optional boolean, use => true to insert the one and only sub child as top-level item.
        /// Use for labels, etc.</param>
        public static TreeNode<NaviItemBase> AddChildren(TreeNode<NaviItemBase> root, NaviItemBase topChild, List<NaviItemBase> subChildren, bool useASingleSubChildAsTopChild = false)
        {
            // Returns the node that was added so more children can hang from it; with an empty
            // list, a bare top child is still added.
            TreeNode<NaviItemBase> item = null;

            // Exactly one sub child with the flag set replaces the top child, and topChild is then
            // ignored; two or more always go under topChild.
            if (useASingleSubChildAsTopChild && subChildren.Count == 1)
            {
                item = root.AddChild(subChildren[0]);
            }
            else
            {
                item = root.AddChild(topChild);

                foreach (NaviItemBase nb in subChildren)
                {
                    item.AddChild(nb);
                }
            }

            return item;
        }
    }
}
