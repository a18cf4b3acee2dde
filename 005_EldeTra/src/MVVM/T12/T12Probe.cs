/*
 * Holds one resistance-thermometer probe's calibration (reference resistances, CVD and ITS-90
 * coefficients, a calculation mode, label, id and change date) and exposes it to an Xceed property
 * grid grouped into ordered categories. The coefficient, label, id, date and mode setters flag the
 * probe as modified when the value differs and raise PropertyChanged. The modified flag in turn
 * refreshes the starred display label. The calc methods turn a measured resistance into degrees
 * Celsius, either with the CVD equation solved iteratively here or through the ITS90_Math
 * routines. Grid visibility is switched by rewriting Browsable attributes through reflection, and
 * a hash of the field values lets callers tell whether a probe changed since a snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using EldeTra.Lib;
using EldeTra.MVVM.Instruments.DRASATIX.T12;
using EldeTra.MVVM.Instruments.DRASATIX.T12Common;
using Newtonsoft.Json;
using XceedPropertyGrid_Binding.Annotations;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace EldeTra.MVVM.T12
{
    /// <summary>
    /// The CategoryOrder ranks fix the order of the grid's category groups, from main settings at 1
    /// to options at 7; category names used on the properties below must match these strings
    /// exactly to be ordered.
    /// </summary>
    [Serializable]
    [CategoryOrder("Main settings", 1)]
    [CategoryOrder("Resistance", 2)]
    [CategoryOrder("CVD Coeffs", 3)]
    [CategoryOrder("ITS-90 Coeffs", 4)]
    [CategoryOrder("ITS-90 Coeffs (range 4)", 5)]
    [CategoryOrder("ITS-90 Coeffs (range 5)", 6)]
    [CategoryOrder("Options", 7)]
    public class T12Probe : IComparable, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by every value-changing setter; nothing in this class sets it back to false, so
        /// clearing it is left to whoever assigns IsModified.
        /// </summary>
        private bool _isModified = false;
        /// <summary>
        /// Keeps the label as it was before a rename, captured only while this is null or empty.
        /// </summary>
        private string _oldLabel;

        /// <summary>
        /// The order leaves a fresh probe already flagged modified. The first Label assignment
        /// changes null to "new Probe", SetDefaultValues assigns it again, which makes OldLabel
        /// "new Probe", and DateLastChange going from null to the literal "now" flags a change.
        /// </summary>
        public T12Probe()
        {
            Label = "new Probe";
            SetDefaultValues();
            CreateNewGUID(true);
            DateLastChange = "now";
        }

        /// <summary>
        /// Folds the label, id, date and all coefficient fields into one value through an anonymous
        /// type's generated hash. The calculation mode is not among them, so changing only the mode
        /// leaves this value the same.
        /// </summary>
        public int HashCode => new
        {
            label, guid, dateLastChange,
            r0, a, b, c, its90a4, its90b4, its90a7, its90b7, its90c7,
            its90a5, its90b5, its90rtpw
        }.GetHashCode();

        /// <summary>
        /// Compare against a HashCode taken earlier to see whether any of the hashed fields changed
        /// since then.
        /// </summary>
        public bool IsHashCodeIdentical(int hashCode)
        {
            return HashCode == hashCode;
        }

        /// <summary>
        /// Builds and returns a separate probe rather than filling this one, so the result starts
        /// from constructor defaults and each assignment goes through the flagging setters.
        /// </summary>
        internal T12Probe FromOldFormat(T12ProbeOldFormat probeOldFormat)
        {
            T12Probe probe = new T12Probe();

            probe.A = probeOldFormat.A;
            probe.B = probeOldFormat.B;
            probe.C = probeOldFormat.C;
            probe.R0 = probeOldFormat.R0;
            probe.A4 = probeOldFormat.A4;
            // The old format's A7, B7 and C7 map onto Ax, Bx and Cx, while A4 and B4 keep their
            // names.
            probe.Ax = probeOldFormat.A7;
            probe.B4 = probeOldFormat.B4;
            probe.Bx = probeOldFormat.B7;
            probe.Cx = probeOldFormat.C7;
            probe.RTPW = probeOldFormat.RTPW;
            probe.DateLastChange = probeOldFormat.DateLastChange;
            probe.GUID = probeOldFormat.GUID;
            probe.Label = probeOldFormat.Label;

            // Only CVD and ITS90 are translated; any other old mode leaves the new probe at its
            // default CVD mode.
            if (probeOldFormat.TemperatureCalculationMode == EldeTra.MVVM.Instruments.DRASATIX.T12.CalculationMode.CVD)
            {
                probe.TemperatureCalculationMode = EldeTra.MVVM.T12.CalculationMode.CVD;
            }
            else if (probeOldFormat.TemperatureCalculationMode == EldeTra.MVVM.Instruments.DRASATIX.T12.CalculationMode.ITS90)
            {
                probe.TemperatureCalculationMode = EldeTra.MVVM.T12.CalculationMode.ITS90;
            }

            return probe;
        }

        /// <summary>
        ///     Reference resistance RO
        /// </summary>
        private double r0 = 100;

        [Category("Resistance")]
        [Browsable(true)]
        public double R0
        {
            get => r0;
            set
            {
                // Same pattern in each setter below: the change flag is raised only when the value
                // differs, but the assignment and the notification happen on every set.
                if (!Equals(r0, value))
                {
                    IsModified = true;
                }

                r0 = value;
                RaisePropertyChanged();
            }
        }

        //'R(t) = R0*[1 + A*t + B*t^2 + C*t^3*(t-100)]
        private double a = 0.0039083;

        [Category("CVD Coeffs")]
        [Browsable(true)]
        public double A
        {
            get => a;
            set
            {
                if (!Equals(a, value))
                {
                    IsModified = true;
                }

                a = value;
                RaisePropertyChanged();
            }
        }

        private double b = -5.775e-07;

        [Category("CVD Coeffs")]
        [Browsable(true)]
        public double B
        {
            get => b;
            set
            {
                if (!Equals(b, value))
                {
                    IsModified = true;
                }

                b = value;
                RaisePropertyChanged();
            }
        }

        private double c = -4.183e-12;

        [Category("CVD Coeffs")]
        [Browsable(true)]
        public double C
        {
            get => c;
            set
            {
                if (!Equals(c, value))
                {
                    IsModified = true;
                }

                c = value;
                RaisePropertyChanged();
            }
        }

        private double its90rtpw = 100;

        [Category("Resistance")]
        [Browsable(true)]
        public double RTPW
        {
            get => its90rtpw;
            set
            {
                if (!Equals(its90rtpw, value))
                {
                    IsModified = true;
                }

                its90rtpw = value;
                RaisePropertyChanged();
            }
        }

        private double its90a4;

        [Category("ITS-90 Coeffs (range 4)")]
        [Browsable(true)]
        [DisplayName("A4")]
        public double A4
        {
            get => its90a4;
            set
            {
                if (!Equals(its90a4, value))
                {
                    IsModified = true;
                }

                its90a4 = value;
                RaisePropertyChanged();
            }
        }

        private double its90b4;

        [Category("ITS-90 Coeffs (range 4)")]
        [Browsable(true)]
        [DisplayName("B4")]
        public double B4
        {
            get => its90b4;
            set
            {
                if (!Equals(its90b4, value))
                {
                    IsModified = true;
                }

                its90b4 = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Shown in the grid as "A" under the ITS-90 category, so its display name matches the CVD
        /// coefficient A. Visibility code must therefore use the property names Ax, Bx and Cx, not
        /// the display names.
        /// </summary>
        private double its90a7;

        [Category("ITS-90 Coeffs")]
        [Browsable(true)]
        [DisplayName("A")]
        public double Ax
        {
            get => its90a7;
            set
            {
                if (!Equals(its90a7, value))
                {
                    IsModified = true;
                }

                its90a7 = value;
                RaisePropertyChanged();
            }
        }

        private double its90b7;

        [Category("ITS-90 Coeffs")]
        [Browsable(true)]
        [DisplayName("B")]
        public double Bx
        {
            get => its90b7;
            set
            {
                if (!Equals(its90b7, value))
                {
                    IsModified = true;
                }

                its90b7 = value;
                RaisePropertyChanged();
            }
        }

        private double its90c7 = 0;

        [Category("ITS-90 Coeffs")]
        [Browsable(true)]
        [DisplayName("C")]
        public double Cx
        {
            get => its90c7;
            set
            {
                if (!Equals(its90c7, value))
                {
                    IsModified = true;
                }

                its90c7 = value;
                RaisePropertyChanged();
            }
        }

        private double its90a5 = 0;

        [Category("ITS-90 Coeffs (range 5)")]
        [Browsable(true)]
        [DisplayName("A5")]
        public double A5
        {
            get => its90a5;
            set
            {
                if (!Equals(its90a5, value))
                {
                    IsModified = true;
                }

                its90a5 = value;
                RaisePropertyChanged();
            }
        }

        private double its90b5;

        [Category("ITS-90 Coeffs (range 5)")]
        [Browsable(true)]
        [DisplayName("B5")]
        public double B5
        {
            get => its90b5;
            set
            {
                if (!Equals(its90b5, value))
                {
                    IsModified = true;
                }

                its90b5 = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Raised after the mode property's PropertyChanged, so listeners see the new mode already
        /// stored.
        /// </summary>
        public event EventHandler TemperatureCalculationModeChanged;

        public void OnTemperatureCalculationModeChanged()
        {
            TemperatureCalculationModeChanged?.Invoke(this, EventArgs.Empty);
        }

        private CalculationMode calculationMode = CalculationMode.CVD;

        [Category("Main settings")]
        [Browsable(true)]
        [DisplayName("Calculation mode")]
        [ItemsSource(typeof(CalcualtionModeItemsSource))]
        public CalculationMode TemperatureCalculationMode
        {
            get => calculationMode;
            set
            {
                if (!Equals(calculationMode, value))
                {
                    IsModified = true;
                }

                calculationMode = value;
                RaisePropertyChanged();
                // Fires on every assignment, including one that repeats the current mode.
                OnTemperatureCalculationModeChanged();
            }
        }

        /// <summary>
        /// Supplies the grid's drop-down for the mode, pairing each enum value with the text shown
        /// to the user.
        /// </summary>
        public class CalcualtionModeItemsSource : IItemsSource
        {
            public ItemCollection GetValues()
            {
                return new ItemCollection { { CalculationMode.CVD, "CVD" }, { CalculationMode.ITS90, "ITS90" }, { CalculationMode.ITS90SubRange5, "ITS90 (subrange 5)" } };
            }
        }

        /// <summary>
        /// Shows only the fields the chosen mode reads. CVD shows R0 and A, B, C; ITS90 shows RTPW,
        /// A4, B4 and Ax, Bx, Cx; subrange 5 shows RTPW, A5 and B5. A mode outside these three
        /// changes nothing.
        /// </summary>
        private void SetVisibility(CalculationMode mode)
        {

            if (mode == CalculationMode.CVD)
            {
                SetVisibility(new List<string> { "A4", "Ax", "B4", "Bx", "Cx", "RTPW" }, false);
                SetVisibility(new List<string> { "A5", "B5" }, false);
                SetVisibility(new List<string> { "A", "B", "C", "R0" }, true);
            }
            else if (mode == CalculationMode.ITS90)
            {
                SetVisibility(new List<string> { "A4", "Ax", "B4", "Bx", "Cx", "RTPW" }, true);
                SetVisibility(new List<string> { "A5", "B5" }, false);
                SetVisibility(new List<string> { "A", "B", "C", "R0" }, false);
            }
            else if (mode == CalculationMode.ITS90SubRange5)
            {
                SetVisibility(new List<string> { "A4", "Ax", "B4", "Bx", "Cx" }, false);
                SetVisibility(new List<string> { "A5", "B5","RTPW" }, true);
                SetVisibility(new List<string> { "A", "B", "C", "R0" }, false);
            }
        }

        public void SetVisibility(List<string> propertyNames, bool isVisible)
        {
            foreach (string propertyName in propertyNames)
            {
                SetVisibility(propertyName, isVisible);
            }
        }
        /// <summary>
        /// Looks the property up by name on the type's descriptors, so a name that is not a
        /// property of this class leaves descriptor null and the next line throws.
        /// </summary>
        public void SetVisibility(string propertyName, bool isVisible)
        {
            System.ComponentModel.PropertyDescriptor descriptor = System.ComponentModel.TypeDescriptor.GetProperties(GetType())[propertyName];
            BrowsableAttribute attribute = (BrowsableAttribute)descriptor.Attributes[typeof(BrowsableAttribute)];
            Type attributeType = attribute.GetType();
            // BrowsableAttribute exposes no setter, so its private "browsable" field is written
            // directly. The attribute comes from the type's descriptors, not from this instance.
            System.Reflection.FieldInfo field = attributeType.GetField("browsable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            field.SetValue(attribute, isVisible);
            // Raising PropertyChanged under the property's own name prompts a bound grid to
            // re-read it and pick up the new visibility.
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Solves R = R0·(1 + A·t + B·t² + C·t³·(t − 100)) for t by rearranging to t = (R/R0 − 1) /
        /// (A + B·t + C·t²·(t − 100)) and feeding each estimate back in.
        /// </summary>
        public double calcCVD(double ohms)
        {
            var Celsius = 0.0;
            var c = 0.0;
            // The C term applies only below R0, that is below 0 °C; at or above it the local c
            // stays 0 and the divisor reduces to A + B·t.
            if (ohms < R0)
            {
                c = C;
            }

            // Fixed 15 passes, starting from t = 0. With R0 = 100 and the default A and B, 138.5 Ω
            // gives about 98.51 on the first pass and about 99.96 on the second, settling near 100
            // °C. A reading equal to R0 gives exactly 0.
            for (var i = 0; i < 15; i++)
            {
                Celsius = (ohms - R0) / R0 / (A + B * Celsius + c * Celsius * Celsius * (Celsius - 100));
            }

            return Celsius;
        }

        /// <summary>
        /// Older ITS-90 path. It loads the range-4 and main coefficients into an ITS90_Math
        /// instance and subtracts 273.15, the kelvin-to-Celsius offset, from its result.
        /// </summary>
        public double calcITS90CelsiusDeprecated(double ohms)
        {
            ITS90_Math its90Math = new ITS90_Math { coeffB0 = { a = A4 ,b = B4}, coeffA0 = {a=Ax,b=Bx,c=Cx},R001 = RTPW};
            return its90Math.CalcTemperature(ohms) - 273.15;
        }

        public double calcITS90Celsius(double ohms)
        {
            // Passes RTPW, the main Ax, Bx, Cx and the range-4 A4, B4 in that order, which must
            // match the order Its90C expects.
            return ITS90_Math.Its90C(RTPW, Ax, Bx, Cx, A4, B4, ohms);
        }

        public double calcITS90SubRange5Celsius(double ohms)
        {
            // Subrange 5 needs only RTPW and the A5 and B5 pair.
            return ITS90_Math.Its90Sr5C(RTPW, A5,B5, ohms);
        }

        [Browsable(false)]
        public string LabelWithModification
        {
            // Computed each time from label and the modified flag, for example "Probe 1*" once
            // edited. Assigning this property only serves to raise its change notification.
            get => label + (IsModified ? "*" : "");
            set
            {
                _labelWithModification = value;
                RaisePropertyChanged();
            }
        }

        [Browsable(false)]
        public string OldLabel
        {
            get => _oldLabel;
            set
            {
                _oldLabel = value;
                RaisePropertyChanged();
            }
        }

        private string _labelWithModification;

        private string label;

        [Category("Main settings")]
        public string Label
        {
            get => label;
            set
            {
                // Captured only while no old label is stored, so later renames keep the first
                // remembered value.
                if (string.IsNullOrEmpty(_oldLabel))
                {
                    OldLabel = label;
                }

                if (!Equals(label, value))
                {
                    IsModified = true;
                }

                label = value;
                RaisePropertyChanged();
                // Refreshes the starred label after IsModified may have just been raised by this
                // same set.
                LabelWithModification = label + (_isModified ? "*" : "");
            }
        }

        private string guid;

        /// <summary>
        /// Read-only in the grid and held as free text; nothing here parses or validates it as a
        /// date.
        /// </summary>
        [Category("Options")]
        [ReadOnly(true)]
        public string DateLastChange
        {
            get => dateLastChange;
            set
            {
                if (!Equals(dateLastChange, value))
                {
                    IsModified = true;
                }

                dateLastChange = value;
                RaisePropertyChanged();
            }
        }

        private string dateLastChange;

        [Category("Options")]
        [Browsable(false)]
        public string GUID
        {
            get => guid;
            set
            {
                if (!Equals(guid, value))
                {
                    IsModified = true;
                }

                guid = value;
                RaisePropertyChanged();
            }
        }

        [Category("Options")]
        [Browsable(true)]
        public bool IsModified
        {
            get => _isModified;
            set
            {
                _isModified = value;
                RaisePropertyChanged();
                // Every change of the flag re-raises the display label so bound lists can add or
                // drop the star.
                LabelWithModification = Label + (_isModified ? "*" : "");
            }
        }

        private void CreateNewGUID(bool useShortGuid = true)
        {
            // Writes the field directly, so a new id neither flags the probe modified nor raises a
            // notification.
            guid = useShortGuid
                ? ShortGuid.NewGuid().ToString()
                : System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Label goes through its setter, while R0 and the CVD coefficients are written to their
        /// fields without notifications. RTPW, the ITS-90 coefficients and the mode are left as
        /// they are.
        /// </summary>
        public virtual void SetDefaultValues()
        {
            Label = "new Probe";
            r0 = 100;
            a = 0.0039083;
            b = -5.775e-07;
            c = -4.183e-12;
        }

        public override string ToString()
        {
            return LabelWithModification;
        }

        /// <summary>
        /// Orders probes by an ordinal comparison of their id strings. Any other argument, null
        /// included, throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is T12Probe probe)
            {
                var otherT12Probe = probe;
                return string.Compare(guid, otherT12Probe.guid, StringComparison.Ordinal);
            }

            throw new ArgumentException("object is not a T12Probe");
        }

        /// <summary>
        /// Keeps the subscriber delegates out of binary serialization of the probe.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// arguments.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
