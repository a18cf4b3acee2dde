/*
 * Computes a calibration deviation for a virtual instrument. The reader declares a UUT temperature
 * channel, a reference temperature channel and a reference offset constant. It also adds a
 * Deviation output channel in kelvin and registers a calculated value under that same key. On each
 * calculation, the calculated value looks up those inputs on the reader by name and returns UUT
 * minus (reference plus offset), using SI units.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Virtual.VirtualBase;
using EldeTra.MVVM.Virtual;
using EldeTra.DataView;
using DRASATIX.WPF.Tools.Physics;
using System;
using NLog;

namespace EldeTra.MVVM.Virtual.VirtualCalibration
{
    /// <summary>
    /// Holds only the reader and re-reads the channels and the offset by name on every access, so
    /// the names must match those the reader's constructor registers.
    /// </summary>
    class MVirtualCalibrationCalculatedValueDeviation : MBasicInstrumentCalculatedValue
    {
        public MVirtualCalibrationCalculatedValueDeviation(MVirtualBaseReader reader, string key) :
            base(key, reader.Data, string.Empty)
        {
            _reader = reader;
        }

        private readonly MVirtualBaseReader _reader;

        #region private fields
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion
        public MBasicInstrumentChannel UUTTemperature
        {
            get
            {
                return _reader.GetChannel("UUT Temperature");
            }
        }

        public MBasicInstrumentChannel ReferenceTemperature
        {
            get
            {
                return _reader.GetChannel("Reference Temperature");
            }
        }

        public double? ReferenceOffset
        {
            get
            {
                return _reader.GetConstant("Reference Offset");
            }
        }
        #region MBasicInstrumentCalculatedValue - public methods
        /// <summary>
        /// Deviation = UUT − (reference + offset) with both temperatures in SI units (kelvin). For
        /// example, UUT 300.25, reference 300.00 and offset 0.10 give 0.15. Any exception,
        /// including the cast of a null offset, returns the -999 marker instead.
        /// </summary>
        protected override double DoCalculation()
        {
            double result;
            try
            {
                result = UUTTemperature.Owner.Reader.Data.GetValueInUnitSI(UUTTemperature.Key)
                    - (ReferenceTemperature.Owner.Reader.Data.GetValueInUnitSI(ReferenceTemperature.Key) + (double)ReferenceOffset);

            }
            catch (Exception)
            {
                result = -999;
            }
            return result;
        }
        #endregion

    }

    public class MVirtualCalibrationReader : MVirtualBaseReader
    {
        /// <summary>
        /// A reader still Undefined after construction is promoted to Ready. Any other non-Ready
        /// state makes this return null, so callers must check the result.
        /// </summary>
        public static MVirtualCalibrationReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MVirtualCalibrationReader reader = new MVirtualCalibrationReader(iosp, data, debugMode);
            if (reader.State == StateE.Undefined)
            {
                reader.State = StateE.Ready;
            }
            if (reader.State != StateE.Ready)
            {
                return null;
            }
            return reader;
        }

        /// <summary>
        /// Private, so readers are only obtained through CreateObject.
        /// </summary>
        private MVirtualCalibrationReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(iosp, data, debugMode)
        {
            AddChannel(Physics.CategoryE.Temperature, "UUT Temperature");
            AddChannel(Physics.CategoryE.Temperature, "Reference Temperature");
            AddConstantChannel("Reference Offset", "");

            // The output channel and the calculated value share the key Deviation, and the channel
            // uses kelvin for both of its unit arguments.
            Data.Channels.Add(new MBasicInstrumentChannel("Deviation", new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInKelvin, Physics.UnitE.TemperatureInKelvin, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            Data.AddCalculatedValue(new MVirtualCalibrationCalculatedValueDeviation(this, "Deviation"));
        }

        /// <summary>
        /// Nothing is needed beyond the base reader's work.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            //Do Nothing
        }
       
    }
}
