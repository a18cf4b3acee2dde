/*
 * Exposes the reader's zero offset as display text for the control panel and passes auto-zero
 * requests to the reader.
 */
using System;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Command;
using EldeTra.MVVM.CPT6100;
using EldeTra.settings;
using EldeTra.instruments;
using System.Windows;
using DRASATIX.WPF.Tools;
using DRASATIX.WPF.Tools.Physics;
using static DRASATIX.WPF.Tools.Physics.Physics;
using EldeTra.DataView;

namespace EldeTra.MVVM.CPT6100
{
    public class VMCPT6100 : ObservableClass
    {
        public MCPT6100Reader reader;
        VMBasicInstrument baseVM;

        string _textCorrection;
        public string TextCorrection
        {
            get
            {
                return _textCorrection;
            }
            set
            {
                _textCorrection = value;
                RaisePropertyChanged("TextCorrection");
            }
        }

        public VMCPT6100(MCPT6100Reader r)
        {
            reader = r;
            baseVM = r.DV;
            // Subscribing to NewValues refreshes TextCorrection after each data update, so a
            // changed offset appears only once the next reading arrives.
            reader.Data.NewValues += Data_NewValues;
        }

        private void Data_NewValues(object sender, EventArgs args)
        {
            // Offset is in pascal, which the appended unit text reflects.
            TextCorrection = reader.Offset.ToString() + " pa";
        }

        public void AutoZero()
        {
            reader.AutoZero();
        }
    }
}
