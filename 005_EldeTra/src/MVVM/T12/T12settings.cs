/*
 * Holds the settings of one T12 instrument: its serial number, the reference module's resistor
 * values and calibration date, and heatmap and graph display options. The Category and Description
 * attributes group and label each property for a property grid, and the Serializable attribute
 * lets the object be saved by serializers that honour it. ToString and CompareTo both work from
 * SerialNumber alone.
 */
using System;
using System.Net.Configuration;
namespace EldeTra.MVVM.T12
{
    [Serializable]
    public class T12settings
    {
        [System.ComponentModel.Category("Instrument")]
        [System.ComponentModel.Description("T12 Serial Number")]
        public string SerialNumber { get; set; }


        [System.ComponentModel.Category("Reference Module")]
        [System.ComponentModel.Description("Reference resistor on channel 15")]
        public double RefOhmsLo { get; set; }
        [System.ComponentModel.Category("Reference Module")]
        [System.ComponentModel.Description("Reference resistor on channel 16")]
        public double RefOhmsHi { get; set; }
        [System.ComponentModel.Category("Reference Module")]
        [System.ComponentModel.Description("Calibration date of the reference module")]
        public string LastCalibration { get; set; }

        [System.ComponentModel.Category("Visualization")]
        [System.ComponentModel.Description("The lower temperature limit for heatmap")]
        public double ColorMinTemp { get; set; }
        [System.ComponentModel.Category("Visualization")]
        [System.ComponentModel.Description("The upper temperature limit for heatmap")]
        public double ColorMaxTemp { get; set; }
        [System.ComponentModel.Category("Visualization")]
        [System.ComponentModel.Description("The number of digits for the actual values")]
        public double DigitActualValues { get; set; }
        [System.ComponentModel.Category("Visualization")]
        [System.ComponentModel.Description("The number of digits for the averaged values")]
        public double DigitAvgValues { get; set; }
        /// <summary>
        /// The graph spans this value either side of its centre, so 0.5 gives a total span of 1.0.
        /// </summary>
        [System.ComponentModel.Category("Visualization")]
        [System.ComponentModel.Description("The +/- Range for the Graph")]
        public double GraphHalfRange { get; set; }
        [System.ComponentModel.Category("Visualization")]
        [System.ComponentModel.Description("Auto Hide Unplugged Channels")]
        public bool AutoHideUnpluggedChannels { get; set; }
        /// <summary>
        /// Lists and editors that call ToString show the serial number, or null when it is unset.
        /// </summary>
        public override string ToString()
        {
            return SerialNumber;
        }

        /// <summary>
        /// Orders by SerialNumber through string.CompareTo; a null SerialNumber on this instance
        /// throws NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is T12settings)
            {
                T12settings compareSetting = (T12settings)obj;

                return SerialNumber.CompareTo(compareSetting.SerialNumber);
            }
            else
            {
                // Any other type, including null, is rejected rather than ordered.
                throw new ArgumentException("object is not a T12setting");
            }
        }
    }
}
