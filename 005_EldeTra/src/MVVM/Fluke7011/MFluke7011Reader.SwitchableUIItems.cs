/*
 * Builds the navigation tree for the instrument's content menu: Session, Data with averaging
 * windows, Settings with common, unit and language entries, Tools and About. Leaf items carry a
 * ReasonE and, for units and languages, a payload (a Physics unit or a language name) that the
 * menu passes back to PostActionHandler. Beta feature flags decide whether some branches are
 * enabled, disabled or hidden.
 */
using PCLTools.Navigation;
using EldeTra.Core;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.Fluke7011;
using DRASATIX.WPF.Tools.Physics;

namespace EldeTra.MVVM.Fluke7011
{
    public partial class MFluke7011Reader
    {

        /// <summary>
        /// Creates a new tree on each call; nothing is cached on the reader.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {

            // Shorthands for the three activation states used throughout the tree.
            NaviItem.ActivationE enabled = NaviItem.ActivationE.Enabled;
            NaviItem.ActivationE disabled = NaviItem.ActivationE.Disabled;
            NaviItem.ActivationE invisible = NaviItem.ActivationE.Hidden;

            // Activation for feature-gated items: with ShowFullMenuTree on they show greyed out,
            // otherwise they are hidden. For example, with EnableLanguageSupport off and
            // ShowFullMenuTree on, Language is Disabled; with both off it is Hidden.
            NaviItem.ActivationE menuCommonSettingsActive = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? disabled : invisible;

            // Root node named root, always enabled; every top-level branch is added to it.
            TreeNode<NaviItemBase> tree = new TreeNode<NaviItemBase>(new NaviItem("root", enabled));

            // ===================
            //    Session  
            // ===================

            var session = tree.AddChild(new NaviItem("Session", enabled));
            // Session leaves raise the load, save and disconnect reasons and carry no payload.
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled));

            // ==============================
            //    Data/average and stddev     
            // ==============================

            var dataAverageAndStdDevItem = tree.AddChild(new NaviItem("Data", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : menuCommonSettingsActive))
                                               .AddChild(new NaviItem("Average and stddev", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : menuCommonSettingsActive));
            // The variable holds the node returned by the chained second AddChild, so these
            // windows sit under Average and stddev, not directly under Data. They are always
            // enabled, even when their parent is gated to Disabled or Hidden.
            dataAverageAndStdDevItem.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled));
            dataAverageAndStdDevItem.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled));
            dataAverageAndStdDevItem.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled));
            dataAverageAndStdDevItem.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled));
            dataAverageAndStdDevItem.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled));
            dataAverageAndStdDevItem.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled));
            dataAverageAndStdDevItem.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled));

            // ===================
            //    Settings     
            // ===================

            var settings = tree.AddChild(new NaviItem("Settings", enabled));
            // Common uses the gated state with no feature flag of its own, so it is never Enabled:
            // it is Disabled with ShowFullMenuTree on and Hidden otherwise.
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, menuCommonSettingsActive));

            // ---------------
            // Units
            // ---------------

            var setUnits = settings.AddChild(new NaviItem("Units", enabled));
            var setUnitPressure = setUnits.AddChild(new NaviItem("Pressure", enabled));
            // Each unit leaf raises the same OnUnitChanged reason, so the Physics unit given as
            // payload is what tells Pa apart from Bar or from a temperature unit.
            setUnitPressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
            setUnitPressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
            setUnitPressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
            setUnitPressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
            setUnitPressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));

            var setUnitFlow = setUnits.AddChild(new NaviItem("Flow", enabled));
            setUnitFlow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
            setUnitFlow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));

            var setUnitTemperature = setUnits.AddChild(new NaviItem("Temperature", enabled));
            setUnitTemperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
            setUnitTemperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
            setUnitTemperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));

            var setUnitAbsoluteHumidity = setUnits.AddChild(new NaviItem("Absolute humidity", enabled));
            setUnitAbsoluteHumidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
            setUnitAbsoluteHumidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            setUnitAbsoluteHumidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            // ---------------
            //  Language
            // ---------------

            var language = settings.AddChild(new NaviItem("Language", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? enabled : menuCommonSettingsActive));
            // Language leaves raise OnLanguageChanged with the displayed name repeated as the
            // string payload, so label and payload must be kept in step when adding a language.
            language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
            language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
            language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
            language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));

            // ===================
            //    Tools     
            // ===================

            var tools = tree.AddChild(new NaviItem("Tools", enabled));
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled));

            // ===================
            //    About 
            // ===================

            var about = tree.AddChild(new NaviItem("About", enabled));
            about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled));

            // The returned tree is consumed by AddViews, which wraps it in the content menu.
            return tree;
        }

    }
}
