/*
 * Observable model of the three channel choices a type-1 reader needs: two pressure channels and
 * one temperature channel. Each Selection records the source reader, that reader's instrument
 * label and serial taken at construction, and the channel key. Its setters raise change
 * notifications so bound dialog controls follow. Completeness rolls up from the three selections
 * to the whole model.
 */
using DRASATIX.WPF.Tools.Command;
using static DRASATIX.WPF.Tools.Physics.Physics;
using EldeTra.Core;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.Virtual.Type1
{
    public class MVirtualType1Settings : ObservableClass
    {
        /// <summary>
        /// All three start as empty selections rather than null, so IsComplete and the reader can
        /// dereference them directly on a fresh model.
        /// </summary>
        private Selection _pressure1 = new Selection();
        private Selection _pressure2 = new Selection();
        private Selection _temperature = new Selection();

        public Selection Pressure1
        {
            get { return _pressure1; }
            set
            {
                _pressure1 = value;
                RaisePropertyChanged("Pressure1");
            }
        }


        public Selection Pressure2
        {
            get { return _pressure2; }
            set
            {
                _pressure2 = value;
                RaisePropertyChanged("Pressure2");
            }
        }


        public Selection Temperature
        {
            get { return _temperature; }
            set
            {
                _temperature = value;
                RaisePropertyChanged("Temperature");
            }
        }

        public MVirtualType1Settings()
        {
        }


        /// <summary>
        /// One chosen channel: the reader that owns it, that reader's label and serial for display,
        /// and the key under which its value is read.
        /// </summary>
        public class Selection : ObservableClass
        {
            private MBasicInstrumentReader _owner;
            public MBasicInstrumentReader Owner
            {
                get
                {
                    return _owner;
                }
                set
                {
                    _owner = value;
                    RaisePropertyChanged("Owner");
                }
            }

            private string _instrument = string.Empty;
            public string Instrument
            {
                get
                {
                    return _instrument;
                }
                set
                {
                    _instrument = value;
                    RaisePropertyChanged("Instrument");
                }
            }

            private string _serial = string.Empty;
            public string Serial
            {
                get
                {
                    return _serial;
                }
                set
                {
                    _serial = value;
                    RaisePropertyChanged("Serial");
                }
            }


            private string _key = string.Empty;
            public string Key
            {
                get
                {
                    return _key;
                }
                set
                {
                    _key = value;
                    RaisePropertyChanged("Key");
                }
            }

            /// <summary>
            /// An empty selection has no owner and empty strings, so IsComplete is false until a
            /// real channel is chosen.
            /// </summary>
            public Selection()
            {
                _owner = null;
                _instrument = string.Empty;
                _serial = string.Empty;
                _key = string.Empty;
            }


            /// <summary>
            /// The owner must not be null here, since its ConcreteComm label and serial are read at
            /// once; later changes there are not picked up.
            /// </summary>
            public Selection(MBasicInstrumentReader owner, string key)
            {
                _owner = owner;
                _instrument = owner.ConcreteComm.LabelExt;
                _serial = owner.ConcreteComm.Serial;
                _key = key;
            }

            /// <summary>
            /// Needs an owner and non-empty label, serial and key; for example, a reader with an
            /// empty Serial can never yield a complete selection, however its key is set.
            /// </summary>
            public bool IsComplete
            {
                get
                {
                    if (_owner == null || string.IsNullOrEmpty(_instrument) || string.IsNullOrEmpty(_serial) || string.IsNullOrEmpty(_key))
                    {
                        return false;
                    }
                    return true;
                }
            }
        }


        /// <summary>
        /// True only when all three selections are complete; the configuration view checks this
        /// before applying, and the view model checks it before prefilling.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                if (Pressure1.IsComplete && Pressure2.IsComplete && Temperature.IsComplete)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
