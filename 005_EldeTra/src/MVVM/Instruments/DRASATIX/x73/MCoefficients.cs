using System;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Instruments.DRASATIX.x73
{
    /// <summary>
    /// Callendar-Van Dusen coefficients of one PT100 of the instrument (R0, A, B, C), with the
    /// actions that read them from the instrument, write them for a test (volatile) or write and
    /// save them (persistent).
    /// </summary>
    public class MCoefficients : ObservableClass
    {
        private string _title = "";
        private double _r0;
        private double _a;
        private double _b;
        private double _c;

        public string Title
        {
            get { return _title; }
            set { _title = value; RaisePropertyChanged("Title"); }
        }

        public double R0
        {
            get { return _r0; }
            set { _r0 = value; RaisePropertyChanged("R0"); }
        }

        public double A
        {
            get { return _a; }
            set { _a = value; RaisePropertyChanged("A"); }
        }

        public double B
        {
            get { return _b; }
            set { _b = value; RaisePropertyChanged("B"); }
        }

        public double C
        {
            get { return _c; }
            set { _c = value; RaisePropertyChanged("C"); }
        }

        public Action ReadFromInstrument { get; set; }

        public Action SaveVolatile { get; set; }

        public Action SavePersistent { get; set; }
    }
}
