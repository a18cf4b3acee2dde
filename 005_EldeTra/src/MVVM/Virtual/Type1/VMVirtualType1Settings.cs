/*
 * Builds the settings dialog's candidate lists from every instrument data set held by the
 * controller, skipping the excluded instrument. A channel whose user unit falls in the pressure
 * category becomes a pressure candidate, and one in the temperature category becomes a temperature
 * candidate. Selected starts as a fresh empty model and is replaced by the passed-in model only
 * when that model is complete.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EldeTra.Core;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Command;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.MVVM.Virtual.Type1
{
    public class VMVirtualType1Settings : ObservableClass
    {
        private MVirtualType1Settings _selected;
        public MVirtualType1Settings Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                RaisePropertyChanged("Selected");
            }
        }

        /// <summary>
        /// One pressure candidate is enough here, even though two pressure selections are needed
        /// for completeness.
        /// </summary>
        public bool HasSelection
        {
            get
            {
                if (PressureKeyList.Count > 0 && TemperatureKeyList.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public ObservableCollection<MVirtualType1Settings.Selection> PressureKeyList { get; set; }
        public ObservableCollection<MVirtualType1Settings.Selection> TemperatureKeyList { get; set; }



        public VMVirtualType1Settings(string excludedInstrument, string excludedSerial, MVirtualType1Settings selected)
        {
            Selected = new MVirtualType1Settings();
            PressureKeyList = new ObservableCollection<MVirtualType1Settings.Selection>();
            TemperatureKeyList = new ObservableCollection<MVirtualType1Settings.Selection>();
            foreach (KeyValuePair<UniqueKey, MBasicInstrumentData> kvp in Core.Controller.Instance.BasicDatas)
            {
                // Data is skipped when either its label or its serial matches, so another
                // instrument that shares only the serial is left out too.
                if (kvp.Value.Owner.ConcreteComm.LabelExt == excludedInstrument || kvp.Value.Owner.ConcreteComm.Serial == excludedSerial)
                {
                    continue;
                }

                foreach (MBasicInstrumentChannel ch in kvp.Value.Channels)
                {
                    // The category comes from the channel's user unit; a channel in neither
                    // category appears in neither list.
                    if (UnitMan.Instance.GetCategory(ch.UnitUser) == CategoryE.Pressure)
                    {
                        PressureKeyList.Add(new MVirtualType1Settings.Selection(kvp.Value.Owner, ch.Key));
                    }
                    if (UnitMan.Instance.GetCategory(ch.UnitUser) == CategoryE.Temperature)
                    {
                        TemperatureKeyList.Add(new MVirtualType1Settings.Selection(kvp.Value.Owner, ch.Key));
                    }
                }
            }

            // An incomplete model is not shown at all; the dialog then starts from the empty model
            // created above.
            if (selected.IsComplete)
            {
                Selected = selected;
            }
        }
    }
}
