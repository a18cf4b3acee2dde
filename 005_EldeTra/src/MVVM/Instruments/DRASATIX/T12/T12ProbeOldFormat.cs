/*
 * Holds the calibration data for one thermometer probe: Callendar–Van Dusen coefficients (R0, A,
 * B, C), ITS-90 coefficients (RTPW, A4, B4, A7, B7, C7), a calculation mode, a label, a GUID and a
 * last-change text. Every property simply reads or writes its backing field. The Category
 * attributes group the properties when they are shown in a property grid. The constructor fills in
 * defaults, assigns a fresh GUID and sets the change text. ToString and CompareTo both use the
 * label, so lists show probes by name and sort them alphabetically.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace EldeTra.MVVM.Instruments.DRASATIX.T12
{
    /// <summary>
    /// Keeps all necessary data for a standard thermometer (T12)
    /// </summary>
    [Serializable]
    public class T12ProbeOldFormat : IComparable
    {
        #region serializable fields
        /// <summary>
        /// SetDefaultValues is called by the constructor and rewrites the first five of these
        /// values. Only RTPW and the calculation mode get their starting values solely from these
        /// initializers.
        /// </summary>
        private string label = "new Probe";
        private double r0 = 100;
        private double a = 0.0039083;
        private double b = -0.0000005775;
        private double c = -0.000000000004183;
        private double its90rtpw = 100;
        private String guid;
        private String dateLastChange;
        /// <summary>
        /// With no initializer, the ITS-90 coefficients start at 0.0.
        /// </summary>
        private double its90a4;
        private double its90b4;
        private double its90a7;
        private double its90b7;
        private double its90c7;

        private CalculationMode calculationMode = CalculationMode.CVD;
        #endregion



        #region Properties
        // Properties
        [Category("CVD Coeffs")]
        public double R0
        {
            get { return r0; }
            set { r0 = value; }
        }
        [Category("CVD Coeffs")]
        public double A
        {
            get { return a; }
            set { a = value; }
        }
        [Category("CVD Coeffs")]
        public double B
        {
            get { return b; }
            set { b = value; }
        }
        [Category("CVD Coeffs")]
        public double C
        {
            get { return c; }
            set { c = value; }
        }

        [Category("ITS-90 Coeffs")]
        public double RTPW
        {
            get { return its90rtpw; }
            set { its90rtpw = value; }
        }
        [Category("ITS-90 Coeffs")]
        public double A4
        {
            get { return its90a4; }
            set { its90a4 = value; }
        }
        [Category("ITS-90 Coeffs")]
        public double B4
        {
            get { return its90b4; }
            set { its90b4 = value; }
        }
        [Category("ITS-90 Coeffs")]
        public double A7
        {
            get { return its90a7; }
            set { its90a7 = value; }
        }
        [Category("ITS-90 Coeffs")]
        public double B7
        {
            get { return its90b7; }
            set { its90b7 = value; }
        }
        [Category("ITS-90 Coeffs")]
        public double C7
        {
            get { return its90c7; }
            set { its90c7 = value; }
        }
        [Category("Settings")]
        public CalculationMode TemperatureCalculationMode
        {
            get { return calculationMode; }
            set { calculationMode = value; }
        }
        [Category("Settings")]
        public String Label
        {
            get { return label; }
            set { label = value; }
        }
        /// <summary>
        /// These two properties have no Category, so a property grid lists them under its default
        /// group.
        /// </summary>
        public String DateLastChange
        {
            get { return dateLastChange; }
            set { dateLastChange = value; }
        }
        public String GUID
        {
            get { return guid; }
            set { guid = value; }
        }
        #endregion


        // Constructors
        public T12ProbeOldFormat()
        {
            // SetDefaultValues is virtual, so an override in a derived class runs here, before the
            // derived constructor body.
            SetDefaultValues();
            CreateNewGUID();
            // The value is the literal text "now", not a formatted timestamp.
            DateLastChange = "now";
        }

        #region private methods

        private void CreateNewGUID()
        {
            // Every construction gets a new GUID in the hyphenated 36-character form, e.g.
            // "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx".
            guid = Guid.NewGuid().ToString();
        }
        #endregion private methods



        #region public methods


        /// <summary>
        /// Sets a default set of values for an empty thermometer
        /// </summary>
        public virtual void SetDefaultValues()
        {
            // Only the label and the CVD coefficients are reset. RTPW, the ITS-90 coefficients,
            // the mode, the GUID and the date keep their current values.
            label = "new Probe";
            r0 = 100;
            a = 0.0039083;
            b = -0.0000005775;
            c = -0.000000000004183;
        }



        #region Object

        /// <summary>
        /// Translation into a string (for comboboxes)
        /// </summary>
        /// <returns>The label</returns>
        public override string ToString()
        {
            // If Label has been set to null, this returns null.
            return label;
        }
        #endregion Object


        /// <summary>
        /// for sorting by label field
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // A null argument fails this type test and throws, just like any other type would.
            if (obj is T12ProbeOldFormat)
            {
                T12ProbeOldFormat pThermo = (T12ProbeOldFormat)obj;
                // This uses string.CompareTo, which orders by the current culture and throws if
                // this probe's label is null.
                return this.label.CompareTo(pThermo.Label);
            }
            else
                throw new ArgumentException("object is not a T12Probe (old format)");
        }
        #endregion public methods
    }
}
