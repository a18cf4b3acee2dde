/*
 * Holds one instrument's correction settings (a correction mode, seven coefficients A0 to A6 and a
 * list of reference/reading pairs) and stores each set as its own XML file. The file name is built
 * from InstrumentType, SN and Key under the instrument correction folder read from the shared
 * settings. Serialize, Delete and the caller of Deserialize must therefore agree on those three
 * values and on that folder. Every constructor goes through Initialize, and Clone builds a copy
 * whose point list does not share entries with the source.
 */
using EldeTra.MVVM.Basic;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls.Primitives;

namespace EldeTra.MVVM.Settings
{
    /// <summary>
    /// This class contains all necessary data for a instrument correction
    /// </summary>
    [Serializable]
    public class MSettingsInstrumentCorrection
    {
        /// <summary>
        /// Logger 
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region public properties
        /// <summary>
        /// Instrument type
        /// </summary>
        public string InstrumentType { get; set; }

        /// <summary>
        /// Serial number
        /// </summary>
        public string SN { get; set; }

        /// <summary>
        /// Instruments key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Correction mode
        /// </summary>
        public MBasicInstrumentCalculatedValue.CorrectionMode Mode { get; set; }

        /// <summary>
        /// Correction coefficient 0
        /// </summary>
        public double A0 { get; set; }

        /// <summary>
        /// Correction coefficient 1
        /// </summary>
        public double A1 { get; set; }

        /// <summary>
        /// Correction coefficient 2
        /// </summary>
        public double A2 { get; set; }

        /// <summary>
        /// Correction coefficient 3
        /// </summary>
        public double A3 { get; set; }

        /// <summary>
        /// Correction coefficient 4
        /// </summary>
        public double A4 { get; set; }

        /// <summary>
        /// Correction coefficient 5
        /// </summary>
        public double A5 { get; set; }

        /// <summary>
        /// Correction coefficient 6
        /// </summary>
        public double A6 { get; set; }

        /// <summary>
        /// Correction calibration points
        /// </summary>
        public ObservableCollection<Correction> Corrections { get; set; }
        #endregion

        /// <summary>
        /// This class contains all data for a specific correction
        /// </summary>
        [Serializable]
        public class Correction
        {
            /// <summary>
            /// One calibration point, pairing the reference value with the value the instrument
            /// read.
            /// </summary>
            public double Reference { get; set; }
            public double Reading { get; set; }

            public Correction()
            {
                Reference = 0.0;
                Reading = 0.0;
            }

            public Correction(double reference, double reading)
            {
                Reference = reference;
                Reading = reading;
            }
        }

        /// <summary>
        /// The four constructors differ only in which identifying strings they pass. Missing ones
        /// become empty strings, which later show up as empty segments in the file name.
        /// </summary>
        public MSettingsInstrumentCorrection()
        {
            Initialize(String.Empty, String.Empty, String.Empty);
        }

        public MSettingsInstrumentCorrection(string instrumentType)
        {
            Initialize(instrumentType, String.Empty, String.Empty);
        }

        public MSettingsInstrumentCorrection(string instrumentType, string sn)
        {
            Initialize(instrumentType, sn, String.Empty);
        }

        public MSettingsInstrumentCorrection(string instrumentType, string sn, string key)
        {
            Initialize(instrumentType, sn, key);
        }

        /// <summary>
        /// Sets the defaults: polynomial mode, all coefficients zero and an empty, non-null point
        /// list.
        /// </summary>
        private void Initialize(string instrumentType, string sn, string key)
        {
            InstrumentType = instrumentType;
            SN = sn;
            Key = key;

            Mode = MBasicInstrumentCalculatedValue.CorrectionMode.Polynomial;
            A0 = 0.0;
            A1 = 0.0;
            A2 = 0.0;
            A3 = 0.0;
            A4 = 0.0;
            A5 = 0.0;
            A6 = 0.0;

            Corrections = new ObservableCollection<Correction>();
        }

        /// <summary>
        /// Returns null for null input. Points are recreated rather than shared, and a null entry
        /// stays null. A null list in the source replaces the empty list the constructor made, so
        /// the copy's list is null too.
        /// </summary>
        public static MSettingsInstrumentCorrection Clone(MSettingsInstrumentCorrection obj)
        {
            if (obj == null)
            {
                return null;
            }

            MSettingsInstrumentCorrection copy = new MSettingsInstrumentCorrection(obj.InstrumentType, obj.SN, obj.Key);
            copy.Mode = obj.Mode;
            copy.A0 = obj.A0;
            copy.A1 = obj.A1;
            copy.A2 = obj.A2;
            copy.A3 = obj.A3;
            copy.A4 = obj.A4;
            copy.A5 = obj.A5;
            copy.A6 = obj.A6;

            if (obj.Corrections == null)
            {
                copy.Corrections = null;
            }
            else
            {
                foreach (Correction correction in obj.Corrections)
                {
                    copy.Corrections.Add(correction == null ? null : new Correction(correction.Reference, correction.Reading));
                }
            }

            return copy;
        }

        /// <summary>
        /// Returns true only when the file for the current InstrumentType, SN and Key existed and
        /// was removed. A missing file, or any exception (including one while building the path),
        /// gives false.
        /// </summary>
        public bool Delete()
        {
            try
            {
                string pathName = GetFullPath(InstrumentType, SN, Key);

                if (File.Exists(pathName))
                {
                    File.Delete(pathName);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Writes to the path from the three-argument GetFullPath. Exceptions here are not caught
        /// and reach the caller.
        /// </summary>
        public void Serialize()
        {
            string fullPathName = GetFullPath(InstrumentType, SN, Key);

            DRASATIX.WPF.Tools.File.FileSerializerBase.SerializeObject(this, fullPathName);
        }

        /// <summary>
        /// Never returns null. A null result or any exception while reading or casting gives a new
        /// default object, so the caller cannot tell a failed read from a file holding defaults.
        /// </summary>
        public static MSettingsInstrumentCorrection Deserialize(string path)
        {
            try
            {
                MSettingsInstrumentCorrection res = (MSettingsInstrumentCorrection)DRASATIX.WPF.Tools.File.FileSerializerBase.DeserializeObject(path);

                if (res != null)
                {
                    return res;
                }
            }
            catch (Exception)
            {
            }

            return new MSettingsInstrumentCorrection();
        }

        /// <summary>
        /// Appends a backslash only when the base lacks one, then joins type, serial number and key
        /// with underscores. For example, base "corr", type "T12", SN "7" and key "" give
        /// "corr\T12_7_.xml". A null base path throws.
        /// </summary>
        public static string GetFullPath(string basePath, string instrumentType, string sn, string key)
        {
            basePath = basePath.EndsWith("\\") ? basePath : basePath + "\\";

            return basePath + instrumentType + "_" + sn + "_" + key + ".xml";
        }

        /// <summary>
        /// Same layout as the overload above, but the folder is read from the shared settings on
        /// every call. Changing that setting moves where later saves, deletes and loads look.
        /// </summary>
        public static string GetFullPath(string instrumentType, string sn, string key)
        {
            string basePath = MGeckoSettings.Instance.MSettingsData.Common.InstrumentCorrectionPath;
            basePath = basePath.EndsWith("\\") ? basePath : basePath + "\\";

            return basePath + instrumentType + "_" + sn + "_" + key + ".xml";
        }
    }
}
