using System;
using AlsaRel.BaseDataTypes;

namespace zaldaVia
{
    /// <summary>
    /// The composite bus types of the profile. Each registers its fields in byte order; values
    /// of humidity and temperature are hundredths in a signed 16 bit value, as in the profile.
    /// </summary>
    public static class NovaxTypes
    {
        /// <summary>
        /// Registers count numerics of type T in a row.
        /// </summary>
        private static Numeric<T>[] RegNumerics<T>(CustomNovaxTypeHelper type, int count)
        {
            Numeric<T>[] values = new Numeric<T>[count];
            for (int i = 0; i < count; i++)
                values[i] = type.RegNewProperty<Numeric<T>>(new Numeric<T>());
            return values;
        }

        /// <summary>
        /// Kind of the dummy values the device puts out.
        /// </summary>
        [Serializable]
        public class TDummyKind : CustomNovaxTypeHelper
        {
            /// <summary>
            /// The numbers follow the indexes of the dummy values (1 temperature, 2 humidity).
            /// </summary>
            public enum T_DummyKind : byte
            {
                Off = 0,
                Temperature = 1,
                Humidity = 2,
            }

            private Numeric<byte> _kind;

            /// <summary>
            /// The dummy kind.
            /// </summary>
            public T_DummyKind DummyKind
            {
                get { return (T_DummyKind)_kind.Value; }
                set { _kind.Value = (byte)value; }
            }

            public TDummyKind()
            {
                _kind = RegNewProperty<Numeric<byte>>(new Numeric<byte>());
            }
        }

        /// <summary>
        /// Address and length of a block of the factory data base.
        /// </summary>
        [Serializable]
        public class MAStr : CustomNovaxTypeHelper
        {
            /// <summary>
            /// Start address in the factory data base.
            /// </summary>
            public Numeric<ushort> Address { get; private set; }
            /// <summary>
            /// Number of bytes to read.
            /// </summary>
            public Numeric<byte> Length { get; private set; }

            public MAStr()
            {
                Address = RegNewProperty<Numeric<ushort>>(new Numeric<ushort>());
                Length = RegNewProperty<Numeric<byte>>(new Numeric<byte>());
            }
        }

        /// <summary>
        /// The factory calibration, 91 bytes; the last byte tells whether it exists.
        /// </summary>
        [Serializable]
        public class T_Calstruct : CustomNovaxTypeHelper
        {
            /// <summary>
            /// Date of the calibration.
            /// </summary>
            public T_DATIM CalDate { get; private set; }
            /// <summary>
            /// Visum of the calibration.
            /// </summary>
            public STRf Visum { get; private set; }
            /// <summary>
            /// Temperature of the calibration, in hundredths.
            /// </summary>
            public Numeric<short> Temperature { get; private set; }
            /// <summary>
            /// Reference values of the humidity calibration points, in hundredths.
            /// </summary>
            public Numeric<short>[] HumReference { get; private set; }
            /// <summary>
            /// Measured values of the humidity calibration points, in hundredths.
            /// </summary>
            public Numeric<short>[] HumMeasured { get; private set; }
            /// <summary>
            /// Reference values of the temperature calibration points, in hundredths.
            /// </summary>
            public Numeric<short>[] TempReference { get; private set; }
            /// <summary>
            /// Measured values of the temperature calibration points, in hundredths.
            /// </summary>
            public Numeric<short>[] TempMeasured { get; private set; }
            /// <summary>
            /// True if a factory calibration exists.
            /// </summary>
            public BOOLEAN Existing { get; private set; }

            public T_Calstruct()
            {
                CalDate = RegNewProperty<T_DATIM>(new T_DATIM());
                Visum = RegNewProperty<STRf>(new STRf(20));
                Temperature = RegNewProperty<Numeric<short>>(new Numeric<short>());
                HumReference = RegNumerics<short>(this, quaneNexProfile.MaxHumCalPointsEntriesCnt);
                HumMeasured = RegNumerics<short>(this, quaneNexProfile.MaxHumCalPointsEntriesCnt);
                TempReference = RegNumerics<short>(this, quaneNexProfile.MaxTempCalPointsEntriesCnt);
                TempMeasured = RegNumerics<short>(this, quaneNexProfile.MaxTempCalPointsEntriesCnt);
                Existing = RegNewProperty<BOOLEAN>(new BOOLEAN());
            }
        }

        /// <summary>
        /// All measured values.
        /// </summary>
        [Serializable]
        public class MvalFull : CustomNovaxTypeHelper
        {
            /// <summary>
            /// Humidity, in hundredths.
            /// </summary>
            public Numeric<short> Humidity { get; private set; }
            /// <summary>
            /// Temperature, in hundredths.
            /// </summary>
            public Numeric<short> Temperature { get; private set; }
            /// <summary>
            /// Dew point, in hundredths.
            /// </summary>
            public Numeric<short> DewPoint { get; private set; }
            /// <summary>
            /// Sensor status.
            /// </summary>
            public Numeric<byte> Status { get; private set; }

            public MvalFull()
            {
                Humidity = RegNewProperty<Numeric<short>>(new Numeric<short>());
                Temperature = RegNewProperty<Numeric<short>>(new Numeric<short>());
                DewPoint = RegNewProperty<Numeric<short>>(new Numeric<short>());
                Status = RegNewProperty<Numeric<byte>>(new Numeric<byte>());
            }
        }

        /// <summary>
        /// Parameters of a pre calibration: the reference and its value.
        /// </summary>
        [Serializable]
        public class PreCalPar : CustomNovaxTypeHelper
        {
            /// <summary>
            /// The reference (quaneNexProfile.RefIndexes).
            /// </summary>
            public Numeric<byte> RefIndex { get; private set; }
            /// <summary>
            /// Value of the reference, in hundredths.
            /// </summary>
            public Numeric<short> Reference { get; private set; }

            public PreCalPar()
            {
                RefIndex = RegNewProperty<Numeric<byte>>(new Numeric<byte>());
                Reference = RegNewProperty<Numeric<short>>(new Numeric<short>());
            }
        }

        /// <summary>
        /// Answer of a pre calibration: the calibration point entry it proposes and the values.
        /// </summary>
        [Serializable]
        public class PreCalInfo : CustomNovaxTypeHelper
        {
            /// <summary>
            /// The calibration point entry.
            /// </summary>
            public Numeric<byte> CalPointEntry { get; private set; }
            /// <summary>
            /// Value of the reference, in hundredths.
            /// </summary>
            public Numeric<short> Reference { get; private set; }
            /// <summary>
            /// Measured value, in hundredths.
            /// </summary>
            public Numeric<short> Measured { get; private set; }

            public PreCalInfo()
            {
                CalPointEntry = RegNewProperty<Numeric<byte>>(new Numeric<byte>());
                Reference = RegNewProperty<Numeric<short>>(new Numeric<short>());
                Measured = RegNewProperty<Numeric<short>>(new Numeric<short>());
            }
        }

        /// <summary>
        /// Parameters for storing or clearing a calibration point entry.
        /// </summary>
        [Serializable]
        public class CalPar : CustomNovaxTypeHelper
        {
            /// <summary>
            /// The calibration point entry.
            /// </summary>
            public Numeric<byte> CalPointEntry { get; private set; }
            /// <summary>
            /// The reference (quaneNexProfile.RefIndexes).
            /// </summary>
            public Numeric<byte> RefIndex { get; private set; }
            /// <summary>
            /// Value of the reference, in hundredths.
            /// </summary>
            public Numeric<short> Reference { get; private set; }

            public CalPar()
            {
                CalPointEntry = RegNewProperty<Numeric<byte>>(new Numeric<byte>());
                RefIndex = RegNewProperty<Numeric<byte>>(new Numeric<byte>());
                Reference = RegNewProperty<Numeric<short>>(new Numeric<short>());
            }
        }

        /// <summary>
        /// Answer of storing a calibration point entry.
        /// </summary>
        [Serializable]
        public class StoreCalInfo : CustomNovaxTypeHelper
        {
            /// <summary>
            /// The calibration point entry stored.
            /// </summary>
            public Numeric<byte> CalPointEntry { get; private set; }
            /// <summary>
            /// Date of the calibration.
            /// </summary>
            public T_DATIM CalDate { get; private set; }

            public StoreCalInfo()
            {
                CalPointEntry = RegNewProperty<Numeric<byte>>(new Numeric<byte>());
                CalDate = RegNewProperty<T_DATIM>(new T_DATIM());
            }
        }

        /// <summary>
        /// Old and new password.
        /// </summary>
        [Serializable]
        public class tPswChng : CustomNovaxTypeHelper
        {
            /// <summary>
            /// The password now.
            /// </summary>
            public STRf OldPsw { get; private set; }
            /// <summary>
            /// The new password.
            /// </summary>
            public STRf NewPsw { get; private set; }

            public tPswChng()
            {
                OldPsw = RegNewProperty<STRf>(new STRf(20));
                NewPsw = RegNewProperty<STRf>(new STRf(20));
            }
        }

        /// <summary>
        /// A humidity reference entry with its humidity compensated to a temperature.
        /// </summary>
        [Serializable]
        public class tCalRefData : CustomNovaxTypeHelper
        {
            /// <summary>
            /// The reference (quaneNexProfile.RefIndexes).
            /// </summary>
            public Numeric<byte> RefIndex { get; private set; }
            /// <summary>
            /// Humidity of the reference at the temperature, in hundredths.
            /// </summary>
            public Numeric<short> Humidity { get; private set; }

            public tCalRefData()
            {
                RefIndex = RegNewProperty<Numeric<byte>>(new Numeric<byte>());
                Humidity = RegNewProperty<Numeric<short>>(new Numeric<short>());
            }
        }

        /// <summary>
        /// A row of humidity reference entries.
        /// </summary>
        [Serializable]
        public class tCalRefDataArray : CustomNovaxTypeHelper
        {
            /// <summary>
            /// The entries.
            /// </summary>
            public tCalRefData[] Items { get; private set; }

            public tCalRefDataArray(int count)
            {
                Items = new tCalRefData[count];
                for (int i = 0; i < count; i++)
                    Items[i] = RegNewProperty<tCalRefData>(new tCalRefData());
            }
        }

        /// <summary>
        /// Information of a calibration point entry.
        /// </summary>
        [Serializable]
        public class CalPointEntryInf : CustomNovaxTypeHelper
        {
            /// <summary>
            /// Reference entry of the calibration point (quaneNexProfile.T_SpezRefEntryIndex).
            /// </summary>
            public Numeric<byte> RefEntry { get; private set; }
            /// <summary>
            /// Value of the reference, in hundredths.
            /// </summary>
            public Numeric<short> Reference { get; private set; }
            /// <summary>
            /// Measured value, in hundredths.
            /// </summary>
            public Numeric<short> Measured { get; private set; }
            /// <summary>
            /// Date of the calibration.
            /// </summary>
            public T_DATIM CalDate { get; private set; }

            public CalPointEntryInf()
            {
                RefEntry = RegNewProperty<Numeric<byte>>(new Numeric<byte>());
                Reference = RegNewProperty<Numeric<short>>(new Numeric<short>());
                Measured = RegNewProperty<Numeric<short>>(new Numeric<short>());
                CalDate = RegNewProperty<T_DATIM>(new T_DATIM());
            }
        }
    }
}
