/*
 * Holds an int, a double and a DateTime, raises a change notification through the inherited
 * RaisePropertyChanged whenever any of them is set, and turns the three values into one text line
 * and back. ToSerializeableString writes the fields in a fixed order joined by "_;", and
 * FromSerializeableString reads them back by position, so the two methods must keep the same field
 * order.
 */
using System;
using System.Runtime.CompilerServices;

namespace DRASATIX.WPF.Tools.Command
{
    public interface IComplexProperty
    {
        string ToSerializeableString();
        void FromSerializeableString(string data);
    }


    public class ComplexClass : ObservableClass, IComplexProperty
    {
        /// <summary>
        /// A fresh instance serializes its int as int.MinValue and its double as double.MinValue,
        /// not as zero.
        /// </summary>
        private int _intProperty = int.MinValue; 
        public int IntProperty
        {
            get => _intProperty;
            set
            {
                _intProperty = value;
                RaisePropertyChanged(nameof(IntProperty));
            }
        }

        private double _doubleProperty = double.MinValue;
        public double DoubleProperty
        {
            get => _doubleProperty;
            set
            {
                _doubleProperty = value;
                RaisePropertyChanged(nameof(DoubleProperty));
            }
        }

        private DateTime _dateTimeProperty;
        public DateTime DateTimeProperty
        {
            get => _dateTimeProperty;
            set
            {
                _dateTimeProperty = value;
                RaisePropertyChanged(nameof(DateTimeProperty));
            }
        }

        public string ToSerializeableString()
        {
            // Each value uses the current culture's default format, so the text parses back
            // reliably only under a culture that reads that format; 1.5 may be written as "1,5" in
            // some cultures.
            return IntProperty.ToString() + "_;" + DoubleProperty.ToString() + "_;" + DateTimeProperty.ToString();
        }
        /// <summary>
        /// Needs at least three "_;"-separated fields; a parse failure leaves earlier properties
        /// already set.
        /// </summary>
        public void FromSerializeableString(string data)
        {
            string[] dataFields = data.Split(new[] { "_;" }, StringSplitOptions.None);
            IntProperty = int.Parse(dataFields[0]);
            DoubleProperty = double.Parse(dataFields[1]);
            DateTimeProperty = DateTime.Parse(dataFields[2]);
        }
    }
}
