using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using AlsaRel;
using AlsaRel.BaseDataTypes;

namespace zaldaVia
{
    /// <summary>
    /// Describes devices which are supported vorn this profile.
    /// </summary>
    public enum DeviceKindPrecise : int
    {
        /// <summary>
        /// Unknown Sensor
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// HT_Exx
        /// </summary>
        DevnSens_HT_Exx,
        /// <summary>
        /// T_Nxx
        /// </summary>
        DevnSens_T_Nxx,
        /// <summary>
        /// Val_HT Old Meeter
        /// </summary>
        DevnSens_VAL_HT,
        /// <summary>
        /// qLink Umbilical
        /// </summary>
        DevnLink_Umb,
        /// <summary>
        /// QuaDat
        /// </summary>
        DevQuantaDat,
        /// <summary>
        /// qLink Modbus/RTU
        /// </summary>
        DevnLink_Modbus
    }

    public class quaneNexProfile : Wrp
    {
        /// <summary>
        /// Maximum number of humidity reference entries.
        /// </summary>
        public const int MaxHumRefEntriesCnt = 15;
        /// <summary>
        /// Maximum number of humidity calibration point entries.
        /// </summary>
        public const int MaxHumCalPointsEntriesCnt = 13;
        /// <summary>
        /// Maximum number of temperature calibration point entries.
        /// </summary>
        public const int MaxTempCalPointsEntriesCnt = 2;
        /// <summary>
        /// Nominal temperature of the salt references.
        /// </summary>
        public const double SaltNomTemp = 25d;
        /// <summary>
        /// Default baudrate.
        /// </summary>
        public const int BaudrateDef = 38400;
        /// <summary>
        /// Default stop bit setting.
        /// </summary>
        public const bool TwoStopBitDef = true;

        #region helpers
        /// <summary>
        /// Helper for sending commands with numeric output values.
        /// </summary>
        /// <typeparam name="outType">type of the value.</typeparam>
        /// <param name="opcode">OPCode of the command.</param>
        /// <param name="index">Command Index.</param>
        /// <param name="val">out value.</param>
        /// <returns>The result of the command.</returns>
        private ErrorsProf GetNumeric<outType>(int opcode, int index, out outType val)
        {
            ErrorsSelrero err;
            Numeric<outType> bdt = new Numeric<outType>();
            // The out value starts at the type's zero so callers get a defined value when the
            // request fails.
            val = bdt.Get0Val();
            byte[] buffer;

            err = base.SendRequest(opcode, index, null, out buffer, bdt.ByteBuffSize);
            if (err.IsOk)
            {
                // The conversion result replaces the transport result, so a short or malformed
                // reply is reported even though the send succeeded.
                err = bdt.FromByteBuff(buffer, 0) as ErrorsSelrero;
                val = bdt.Value;
            }
            return new ErrorsProf(err);
        }
        /// <summary>
        /// Helper for sending commands with numeric property values.
        /// </summary>
        /// <param name="opcode">OPCode of the command.</param>
        /// <param name="index">Command Index.</param>
        /// <param name="val">command.</param>
        /// <returns>The result of the command.</returns>
        private ErrorsProf GetINovaxConverter(int opcode, int index, INovaxConverter val)
        {
            ErrorsProf rc;
            byte[] buffer;

            rc = new ErrorsProf(base.SendRequest(opcode, index, null, out buffer, val.ByteBuffSize));
            if (rc.IsOk)
                rc = new ErrorsProf((ErrorsSelrero)val.FromByteBuff(buffer, 0));
            return rc;
        }

        /// <summary>
        /// Helper for sending commands with numeric property values.
        /// </summary>
        /// <param name="opcode">OPCode of the command.</param>
        /// <param name="index">Command Index.</param>
        /// <param name="val">command.</param>
        /// <returns>The result of the command.</returns>
        private ErrorsProf SetINovaxConverter(int opcode, int index, INovaxConverter val)
        {
            // Passing an empty code list means the reply is never parsed and only the command
            // result counts.
            return SetINovaxConverter(opcode, index, val, new int[0]);
        }
        /// <summary>
        /// Helper for sending commands with numeric property values.
        /// </summary>
        /// <param name="opcode">OPCode of the command.</param>
        /// <param name="index">Command Index.</param>
        /// <param name="val">command.</param>
        /// <param name="readReturnDataEc">readReturnDataError code.</param>
        /// <returns>The result of the command.</returns>
        private ErrorsProf SetINovaxConverter(int opcode, int index, INovaxConverter val, int[] readReturnDataEc)
        {
            ErrorsProf rc;
            byte[] buffer;

            rc = new ErrorsProf(
                base.SendCommand(opcode, index, val.ToByteBuff(), out buffer,
                    readReturnDataEc.Length > 0 ? val.ByteBuffSize : 0));
            ErrorsProf rc1;
            // Reply data is parsed only when the result code is one of the listed codes; with an
            // empty list no reply bytes are requested and none are read.
            if (readReturnDataEc.Contains(rc.ErrorCodeAsInt))
            {
                rc1 = new ErrorsProf((ErrorsSelrero)val.FromByteBuff(buffer, 0));
                // A parse failure replaces the command result, otherwise the original code, such
                // as 128, is kept so callers can test for it.
                if (!rc1.IsOk) rc = rc1;
            }
            return rc;
        }

        /// <summary>
        /// Helper for sending commands with string return types.
        /// </summary>
        /// <param name="opcode">OPCode of the command.</param>
        /// <param name="index">Command Index.</param>
        /// <param name="str">out string.</param>
        /// <param name="length">string length.</param>
        /// <returns>The result of the command.</returns>
        private ErrorsProf GetStrF(int opcode, int index, out string str, int length)
        {
            ErrorsProf rc;
            STRf p_str;
            byte[] buffer;
            p_str = new STRf(length);

            rc = new ErrorsProf(base.SendRequest(opcode, index, null, out buffer, length));
            if (rc.IsOk)
            {
                rc = new ErrorsProf(p_str.FromByteBuff(buffer, 0) as ErrorsSelrero);
            }
            // On any failure the string is empty, never null.
            if (rc.IsOk) str = p_str.Value;
            else str = "";
            return rc;
        }

        #endregion

        #region sensor information
        /// <summary>
        /// Reads the number of reference entries of the sensor.
        /// </summary>
        public ErrorsProf GetSensRefEntriesCount(out int value)
        {
            ErrorsProf rc;
            byte raw;
            rc = GetNumeric<byte>(769, 7, out raw);
            value = raw;
            return rc;
        }

        /// <summary>
        /// Reads the bus address of the device.
        /// </summary>
        public ErrorsProf GetDeviceAddress(out DeviceAddress address)
        {
            ErrorsProf rc;
            byte raw;
            rc = GetNumeric<byte>(242, 0, out raw);
            address = (DeviceAddress)raw;
            return rc;
        }

        /// <summary>
        /// Reads the heating voltage of the sensor.
        /// </summary>
        public ErrorsProf GetSensHeatVoltage(out int value)
        {
            ErrorsProf rc;
            short raw;
            rc = GetNumeric<short>(769, 8, out raw);
            value = raw;
            return rc;
        }

        /// <summary>
        /// Reads the maximum manual heating voltage of the sensor.
        /// </summary>
        public ErrorsProf GetSensMaxHeatVoltageMan(out int value)
        {
            ErrorsProf rc;
            short raw;
            rc = GetNumeric<short>(769, 9, out raw);
            value = raw;
            return rc;
        }

        /// <summary>
        /// Reads the maximum protection heating voltage of the sensor.
        /// </summary>
        public ErrorsProf GetSensMaxHeatVoltageProt(out int value)
        {
            ErrorsProf rc;
            short raw;
            rc = GetNumeric<short>(769, 10, out raw);
            value = raw;
            return rc;
        }

        /// <summary>
        /// Reads the gain of the dew protection.
        /// </summary>
        public ErrorsProf GetSensGainDewProtect(out double value)
        {
            ErrorsProf rc;
            ushort raw;
            // Raw value is in units of 1/10000, so a raw 2500 reads as a gain of 0.25.
            rc = GetNumeric<ushort>(769, 11, out raw);
            value = raw / 10000d;
            return rc;
        }

        /// <summary>
        /// Reads or writes the dummy kind.
        /// </summary>
        public ErrorsProf GetSetDummyKind(bool set, ref NovaxTypes.TDummyKind.T_DummyKind dummyKind)
        {
            ErrorsProf rc;
            NovaxTypes.TDummyKind kind = new NovaxTypes.TDummyKind();
            if (set)
            {
                kind.DummyKind = dummyKind;
                rc = SetINovaxConverter(257, 0, kind);
            }
            else
            {
                rc = GetINovaxConverter(257, 0, kind);
                dummyKind = kind.DummyKind;
            }
            return rc;
        }

        /// <summary>
        /// Sends the password for the dummy value / temperature functions.
        /// </summary>
        public ErrorsProf SetDumValTempPsw(string psw)
        {
            ErrorsProf rc = new ErrorsProf();
            STRf p_str = new STRf(20);
            p_str.Value = psw;
            p_str.ExceptionIfTooLong = false;
            rc = SetINovaxConverter(257, 3, p_str);
            return rc;
        }

        /// <summary>
        /// Reads or writes a dummy value (humidity or temperature).
        /// </summary>
        public ErrorsProf GetSetDummyVal(bool set, bool humidity, ref double value)
        {
            ErrorsProf rc;
            bool valueValid = false;
            Numeric<short> num = new Numeric<short>();
            if (set)
            {
                // The device takes hundredths in a signed 16 bit value, so 45.67 is sent as 4567;
                // values beyond about ±327.67 cannot be represented.
                num.Value = Conv.DoubleToInt16(value * 100d);
                // Code 128 is passed as a return-data code, so on that answer the device's reply
                // is parsed back into num and the value it actually applied is returned.
                rc = SetINovaxConverter(257, humidity ? 2 : 1, num, new int[] { 128 });
                // On a write, only code 128 counts as the value being echoed back; a plain OK
                // leaves the caller's value untouched.
                if (rc.ErrorCodeAsInt == 128) valueValid = true;
            }
            else
            {
                rc = GetINovaxConverter(257, humidity ? 2 : 1, num);
                if (rc.IsOk) valueValid = true;
            }
            if (valueValid)
            {
                value = num.Value / 100d;
            }
            return rc;
        }

        /// <summary>
        /// Reads the start value of the dew protection.
        /// </summary>
        public ErrorsProf GetSensStartDewProtect(out double value)
        {
            ErrorsProf rc;
            ushort raw;
            rc = GetNumeric<ushort>(769, 12, out raw);
            // Raw value is in hundredths, so a raw 1250 reads as 12.5.
            value = raw / 100d;
            return rc;
        }

        /// <summary>
        /// Reads the date of manufacture of the sensor.
        /// </summary>
        public ErrorsProf GetSensDateOfManufacture(out T_DATIM dateOfManufacture)
        {
            dateOfManufacture = new T_DATIM();
            ErrorsProf rc;
            byte[] buffer;
            rc = new ErrorsProf(base.SendRequest(769, 4, null, out buffer, dateOfManufacture.ByteBuffSize));
            if (rc.IsOk)
            {
                rc = new ErrorsProf(dateOfManufacture.FromByteBuff(buffer, 0) as ErrorsSelrero);
            }
            return rc;
        }

        /// <summary>
        /// Reads the characteristic document number of the sensor.
        /// </summary>
        public ErrorsProf GetSensCharactDocNr(out string str)
        {
            return GetStrF(769, 0, out str, 20);
        }

        /// <summary>
        /// Reads the serial number of the sensor.
        /// </summary>
        public ErrorsProf GetSensSnr(out string str)
        {
            return GetStrF(769, 1, out str, 20);
        }

        /// <summary>
        /// Checks whether a factory calibration exists.
        /// </summary>
        public ErrorsProf GetIsFactoryCalExisting(out bool present)
        {
            present = false;
            ErrorsProf rc;
            byte[] buffer;
            // The same 91 byte block as the factory calibration is read; only its last byte is
            // checked, and any non-zero value means a calibration is present.
            rc = new ErrorsProf(base.SendRequest(769, 14, null, out buffer, 91));
            // Last() needs at least one byte, so this relies on a successful request returning a
            // non-empty buffer.
            if (rc.IsOk) present = buffer.Last() != 0;
            return rc;
        }

        /// <summary>
        /// Reads the type of the sensor.
        /// </summary>
        public ErrorsProf GetSensType(out string str)
        {
            return GetStrF(769, 2, out str, 20);
        }

        /// <summary>
        /// Reads the register table index.
        /// </summary>
        public ErrorsProf GetRegTabIndex(out int val)
        {
            ushort raw;
            ErrorsProf rc = GetNumeric<ushort>(768, 0, out raw);
            val = raw;
            return rc;
        }

        /// <summary>
        /// Reads the register table capability.
        /// </summary>
        public ErrorsProf GetRegTabCapability(out int val)
        {
            ushort raw;
            ErrorsProf rc = GetNumeric<ushort>(768, 1, out raw);
            val = raw;
            return rc;
        }

        /// <summary>
        /// Reads the required capability level of the table.
        /// </summary>
        public ErrorsProf GetTabReqCapLev(out int val)
        {
            ushort raw;
            ErrorsProf rc = GetNumeric<ushort>(768, 2, out raw);
            val = raw;
            return rc;
        }

        /// <summary>
        /// Reads the visum of the sensor.
        /// </summary>
        public ErrorsProf GetSensVisum(out string str)
        {
            return GetStrF(769, 3, out str, 20);
        }

        /// <summary>
        /// Reads the template of the sensor.
        /// </summary>
        public ErrorsProf GetSensTemplate(out string str)
        {
            return GetStrF(769, 13, out str, 20);
        }

        /// <summary>
        /// Reads the size of the factory data base.
        /// </summary>
        public ErrorsProf GetSensSizeOfFactDb(out int size)
        {
            ushort raw;
            ErrorsProf rc = GetNumeric<ushort>(769, 241, out raw);
            size = raw;
            return rc;
        }

        /// <summary>
        /// Reads data from the factory data base directly.
        /// </summary>
        public ErrorsProf GetSensFactDbDirect(NovaxTypes.MAStr mastr, out byte[] data)
        {
            // The negative length is passed on unchanged to SendRequest together with the address
            // taken from mastr.
            return new ErrorsProf(base.SendRequest(769, 240, mastr.ToByteBuff(), out data, -127));
        }

        /// <summary>
        /// Reads the factory calibration.
        /// </summary>
        public ErrorsProf GetFactCal(out NovaxTypes.T_Calstruct factCal)
        {
            factCal = new NovaxTypes.T_Calstruct();
            ErrorsProf rc;
            byte[] buffer;
            rc = new ErrorsProf(base.SendRequest(769, 14, null, out buffer, 91));
            if (rc.IsOk) rc = (ErrorsProf)factCal.FromByteBuff(buffer, 0);
            return rc;
        }

        /// <summary>
        /// Reads the date of the last factory calibration.
        /// </summary>
        public ErrorsProf GetLastFactCal(out DateTime? lastFactCal)
        {
            T_DATIM datim = new T_DATIM();
            lastFactCal = null;
            ErrorsProf rc;
            byte[] buffer;
            rc = new ErrorsProf(base.SendRequest(769, 5, null, out buffer, 8));
            if (rc.IsOk)
            {
                rc = new ErrorsProf((ErrorsSelrero)datim.FromByteBuff(buffer, 0));
            }
            if (rc.IsOk) lastFactCal = datim.GetDateTime();
            return rc;
        }

        /// <summary>
        /// Reads all measured values.
        /// </summary>
        public ErrorsProf GetSensMeasValsFull(out NovaxTypes.MvalFull vals)
        {
            vals = new NovaxTypes.MvalFull();
            byte[] buffer;
            ErrorsProf rc = new ErrorsProf(base.SendRequest(256, 2, null, out buffer, vals.ByteBuffSize));
            if (rc.IsOk)
            {
                rc = (ErrorsProf)vals.FromByteBuff(buffer, 0);
            }
            return rc;
        }
        #endregion

        #region calibration
        /// <summary>
        /// Starts a pre calibration.
        /// </summary>
        public ErrorsProf DoPreCal(bool tempCal, NovaxTypes.PreCalPar preCalPar, out NovaxTypes.PreCalInfo preCalInfo)
        {
            preCalInfo = new NovaxTypes.PreCalInfo();
            ErrorsProf rc;
            byte[] buffer;
            // Temperature and humidity calibration differ only in opcode; index 0 starts the pre
            // calibration, 1 stores and 2 clears.
            rc = new ErrorsProf(base.SendCommand(tempCal ? 593 : 513, 0, preCalPar.ToByteBuff(), out buffer, preCalInfo.ByteBuffSize));
            if (rc.IsOk) rc = (ErrorsProf)preCalInfo.FromByteBuff(buffer, 0);
            return rc;
        }

        /// <summary>
        /// Stores a calibration point.
        /// </summary>
        public ErrorsProf DoStoreCal(bool tempCal, NovaxTypes.CalPar calPar, out NovaxTypes.StoreCalInfo sci)
        {
            sci = new NovaxTypes.StoreCalInfo();
            // Storing a point sets a 4000 timeout before sending; the setting is not restored
            // afterwards.
            base.SetTimeouts(4000);
            ErrorsProf rc;
            byte[] buffer;
            rc = new ErrorsProf(base.SendCommand(tempCal ? 593 : 513, 1, calPar.ToByteBuff(), out buffer, sci.ByteBuffSize));
            if (rc.IsOk) rc = (ErrorsProf)sci.FromByteBuff(buffer, 0);
            return rc;
        }

        /// <summary>
        /// Clears a calibration point.
        /// </summary>
        public ErrorsProf DoClrCal(bool tempCal, NovaxTypes.CalPar calPar)
        {
            // Clearing sets the same 4000 timeout as storing and also leaves it in place.
            base.SetTimeouts(4000);
            ErrorsProf rc;
            byte[] buffer;
            rc = new ErrorsProf(base.SendCommand(tempCal ? 593 : 513, 2, calPar.ToByteBuff(), out buffer, 0));
            return rc;
        }

        /// <summary>
        /// Changes the password.
        /// </summary>
        public ErrorsProf DoChangePsw(NovaxTypes.tPswChng pswChng)
        {
            ErrorsProf rc;
            byte[] buffer;
            rc = new ErrorsProf(base.SendCommand(514, 4, pswChng.ToByteBuff(), out buffer, 0));
            return rc;
        }

        /// <summary>
        /// Checks whether a password is set.
        /// </summary>
        public ErrorsProf IsPasswordSet(out bool pswIsSet)
        {
            pswIsSet = false;
            sbyte raw;
            // This reads the same opcode and index that DoChangePsw writes; any non-zero byte
            // means a password is set.
            ErrorsProf rc = GetNumeric<sbyte>(514, 4, out raw);
            if (rc.IsOk)
            {
                pswIsSet = raw != 0;
            }
            return rc;
        }

        /// <summary>
        /// Reads all compensated humidity reference values for a temperature.
        /// </summary>
        public ErrorsProf GetCalRefCompHumAll(double temperature, out NovaxTypes.tCalRefDataArray calRefDataArray)
        {
            ErrorsProf rc;
            byte[] buffer;
            int entrySize = new NovaxTypes.tCalRefData().ByteBuffSize;
            int count;
            Numeric<short> temp = new Numeric<short>();
            temp.Value = Conv.DoubleToInt16(temperature * 100d);
            // Index 255 together with a negative length asks for all reference entries at once;
            // the temperature is sent in hundredths, so 23.5 becomes 2350.
            rc = new ErrorsProf(base.SendRequest(1281, 255, temp.ToByteBuff(), out buffer, -255));
            if (rc.IsOk)
            {
                // The reply must be a whole number of entries; for example, with 12 byte entries a
                // 36 byte reply gives 3 entries and 40 bytes is rejected.
                if (buffer.Length % entrySize != 0)
                    rc = new ErrorsProf(ErrorsSelrero.ErrProt.recDataLengthWrong);
            }
            if (rc.IsOk)
            {
                count = buffer.Length / entrySize;
                calRefDataArray = new NovaxTypes.tCalRefDataArray(count);
                rc = (ErrorsProf)calRefDataArray.FromByteBuff(buffer, 0);
            }
            else
            {
                // On failure an empty array is returned, never null.
                calRefDataArray = new NovaxTypes.tCalRefDataArray(0);
            }
            return rc;
        }

        /// <summary>
        /// Reads the calibration reference indexes.
        /// </summary>
        public ErrorsProf GetCalRefIndexes(out byte[] indexe)
        {
            // The negative length is passed on unchanged; the reply is returned as it comes.
            return new ErrorsProf(base.SendRequest(1280, 7, null, out indexe, -15));
        }

        /// <summary>
        /// Reads the calibration reference indexes.
        /// </summary>
        public ErrorsProf GetCalRefIndexes(out RefIndexes[] indexe)
        {
            // Starts empty so the out array is never null when the request fails.
            indexe = new RefIndexes[0];
            byte[] raw;
            ErrorsProf rc = GetCalRefIndexes(out raw);
            if (rc.IsOk)
            {
                // Each raw byte is cast directly; a byte with no named RefIndexes member still
                // becomes an unnamed enum value.
                indexe = new RefIndexes[raw.Length];
                for (int i = 0; i < raw.Length; i++)
                    indexe[i] = (RefIndexes)raw[i];
            }
            return rc;
        }

        /// <summary>
        /// Reads the compensated humidity reference value of one entry for a temperature.
        /// </summary>
        public ErrorsProf GetCalRefCompHum(int refEntry, double temperature, out NovaxTypes.tCalRefData calRefData)
        {
            ErrorsProf rc;
            byte[] buffer;
            Numeric<short> temp = new Numeric<short>();
            // The temperature is sent in hundredths as a signed 16 bit value, so 25.0 becomes
            // 2500.
            temp.Value = Conv.DoubleToInt16(temperature * 100d);
            calRefData = new NovaxTypes.tCalRefData();
            rc = new ErrorsProf(base.SendRequest(1281, refEntry, temp.ToByteBuff(), out buffer, calRefData.ByteBuffSize));
            if (rc.IsOk)
            {
                rc = (ErrorsProf)calRefData.FromByteBuff(buffer, 0);
            }
            return rc;
        }

        /// <summary>
        /// Reads the calibration point entries of the reference entries.
        /// </summary>
        public ErrorsProf GetCalPointEntryForRefEntries(out byte[] calPointEntries)
        {
            // The reply is requested with the size of the maximum number of reference entries.
            return new ErrorsProf(base.SendRequest(514, 1, null, out calPointEntries, MaxHumRefEntriesCnt));
        }

        /// <summary>
        /// Reads the reference entries of the calibration point entries.
        /// </summary>
        public ErrorsProf GetRefEntriesForCalPointEntries(out T_SpezRefEntryIndex[] refEntries)
        {
            refEntries = new T_SpezRefEntryIndex[0];
            byte[] raw;
            // The reply is requested with the size of the maximum number of calibration point
            // entries; bytes 253 to 255 mark auto generated, manual or no calibration.
            ErrorsProf rc = new ErrorsProf(base.SendRequest(514, 0, null, out raw, MaxHumCalPointsEntriesCnt));
            if (rc.IsOk)
            {
                refEntries = new T_SpezRefEntryIndex[raw.Length];
                for (int i = 0; i < raw.Length; i++)
                    refEntries[i] = (T_SpezRefEntryIndex)raw[i];
            }
            return rc;
        }

        /// <summary>
        /// Reads the used calibration point entries.
        /// </summary>
        public ErrorsProf GetUsedCalPointEntries(bool tempCal, out byte[] usedEntries)
        {
            ErrorsProf rc;
            byte[] buffer;
            // The negative length is passed on unchanged; the temperature and humidity
            // calibrations use different opcodes.
            rc = new ErrorsProf(base.SendRequest(tempCal ? 594 : 514, 2, null, out buffer, -13));
            if (rc.IsOk) usedEntries = buffer; else usedEntries = new byte[0];
            return rc;
        }

        /// <summary>
        /// Reads the information of a calibration point entry.
        /// </summary>
        public ErrorsProf GetCalPointEntryInf(bool tempCal, byte calPointEntryIndex, out NovaxTypes.CalPointEntryInf info)
        {
            info = new NovaxTypes.CalPointEntryInf();
            ErrorsProf rc;
            byte[] buffer;
            rc = new ErrorsProf(base.SendRequest(tempCal ? 592 : 512, calPointEntryIndex, null, out buffer, info.ByteBuffSize));
            if (rc.IsOk)
            {
                rc = (ErrorsProf)info.FromByteBuff(buffer, 0);
            }
            return rc;
        }
        #endregion

        #region device state
        /// <summary>
        /// Sets the device to its initial state.
        /// </summary>
        public ErrorsProf SetToInitState()
        {
            ErrorsProf rc;
            byte[] buffer;
            BOOLEAN flag = new BOOLEAN();
            // Writing false sets the initial state; GetInitState inverts the flag it reads, so the
            // device stores true for not initial.
            flag.Value = false;
            rc = new ErrorsProf(base.SendCommand(4, 0, flag.ToByteBuff(), out buffer, 0));
            return rc;
        }

        /// <summary>
        /// Reads whether the device is in its initial state.
        /// </summary>
        public ErrorsProf GetInitState(out bool isInit)
        {
            ErrorsProf rc;
            byte[] buffer;
            BOOLEAN flag = new BOOLEAN();
            rc = new ErrorsProf(base.SendRequest(4, 0, null, out buffer, 1));
            if (rc.IsOk) rc = new ErrorsProf((ErrorsSelrero)flag.FromByteBuff(buffer, 0));
            // Inverted to match SetToInitState, which writes false to mean initial.
            if (rc.IsOk) isInit = !flag.Value; else isInit = false;
            return rc;
        }

        /// <summary>
        /// Determines the sensor kind by the device GUID.
        /// </summary>
        public ErrorsProf CheckGUID(out SensorKind kind)
        {
            kind = SensorKind.Unknown;
            ErrorsProf rc;
            Guid guid;
            rc = new ErrorsProf(base.GetDevGuid(out guid));
            if (rc.IsOk)
            {
                // Sensors are told apart only by their GUID; any other GUID leaves the kind
                // Unknown while still reporting success.
                if (guid.Equals(DEVICEGUID_HT_Exx)) kind = SensorKind.HT_Exx;
                if (guid.Equals(DEVICEGUID_T_Nxx)) kind = SensorKind.T_Nxx;
            }
            return rc;
        }
        #endregion

        private readonly Guid DEVICEGUID_HT_Exx = new Guid("99808AD5-C51E-472A-B866-9BE8D7078346");
        private readonly Guid DEVICEGUID_T_Nxx = new Guid("B4277F70-33D7-4601-8F14-D23E88687EFC");

        public quaneNexProfile()
        {
            // The default bus settings are set on the base when the profile is constructed.
            base.BaudRate = BaudrateDef;
            base.TwoStopBit = TwoStopBitDef;
            base.NovaxB = true;
        }

        /// <summary>
        /// Checks whether the password consists only of letters and digits.
        /// </summary>
        public static bool CheckPswChars(string psw)
        {
            bool ok = true;
            // Upper-casing first lets a single range check cover both letter cases; an empty
            // password passes, and null throws.
            string upper = psw.ToUpper();
            foreach (char c in upper)
            {
                if (!((c >= 'A' && c <= 'Z') || Conv.IsNumeric(c))) ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Checks whether the password is a four digit number greater than zero.
        /// </summary>
        public static bool CheckPswCompatibilityNumOnly(string psw)
        {
            int num = 0;
            bool ok = true;
            // Exactly four characters are required; the digit check runs before parsing so signs
            // or spaces are rejected.
            if (psw.Length != 4) ok = false;
            if (ok)
            {
                foreach (char c in psw)
                {
                    if (!Conv.IsNumeric(c)) ok = false;
                }
            }
            if (ok)
            {
                if (!int.TryParse(psw, out num)) ok = false;
            }
            // This also runs when an earlier check failed, but num is then still 0, so the result
            // stays false; "0000" is rejected as well.
            if (num < 1) ok = false;
            return ok;
        }

        /// <summary>
        /// Sensor kinds which measure humidity.
        /// </summary>
        public static readonly SensorKind[] HumSensors = new SensorKind[] { SensorKind.HT_Exx };

        /// <summary>
        /// The raw address byte is cast directly, so ordinary addresses come back as unnamed enum
        /// values.
        /// </summary>
        public enum DeviceAddress : int
        {
            ForcedAddr = 125,
            StillBoradcast = 126,
            Broadcast = 127,
            NotSet = 255,
        }

        /// <summary>
        /// The values are index codes on the bus and do not follow the humidity order, for example
        /// Salt23 is 12.
        /// </summary>
        public enum RefIndexes : byte
        {
            Salt4 = 0,
            Salt6 = 1,
            Salt11 = 2,
            Salt23 = 12,
            Salt33 = 3,
            Salt43 = 13,
            Salt53 = 4,
            Salt58 = 11,
            Salt75 = 5,
            Salt84 = 6,
            Salt90 = 7,
            Salt97 = 8,
            Salt98 = 9,
            Water = 10,
        }

        public enum SensorKind : int
        {
            Unknown = 0,
            HT_Exx = 1,
            T_Nxx = 2,
        }

        /// <summary>
        /// Values 0 to 14 are the reference entries, up to MaxHumRefEntriesCnt, and 253 to 255 are
        /// special markers.
        /// </summary>
        public enum T_SpezRefEntryIndex : byte
        {
            RefEntry_01 = 0,
            RefEntry_02 = 1,
            RefEntry_03 = 2,
            RefEntry_04 = 3,
            RefEntry_05 = 4,
            RefEntry_06 = 5,
            RefEntry_07 = 6,
            RefEntry_08 = 7,
            RefEntry_09 = 8,
            RefEntry_10 = 9,
            RefEntry_11 = 10,
            RefEntry_12 = 11,
            RefEntry_13 = 12,
            RefEntry_14 = 13,
            RefEntry_15 = 14,
            AutoGen = 253,
            ManCal = 254,
            NoCal = 255,
        }
    }

    /// <summary>
    /// Helper for composing custom types out of registered converter properties.
    /// </summary>
    [Serializable]
    public class CustomNovaxTypeHelper : INovaxConverter
    {
        /// <summary>
        /// The registration order sets the byte layout for size, serialisation and parsing.
        /// </summary>
        private List<INovaxConverter> properties;

        public virtual int ByteBuffSize
        {
            get
            {
                int size = 0;
                foreach (INovaxConverter property in properties)
                {
                    size += property.ByteBuffSize;
                }
                return size;
            }
        }

        public virtual byte[] ToByteBuff()
        {
            int pos = 0;
            // The buffer is the sum of all property sizes, and each property is written right
            // after the one before.
            byte[] buffer = new byte[ByteBuffSize];
            foreach (INovaxConverter property in properties)
            {
                property.ToByteBuff().CopyTo(buffer, pos);
                pos += property.ByteBuffSize;
            }
            return buffer;
        }

        public virtual object FromByteBuff(byte[] buff, int startIndex)
        {
            object result;
            ErrorsProf rc = new ErrorsProf();
            foreach (INovaxConverter property in properties)
            {
                // After the first failure the remaining properties are skipped and that error is
                // returned.
                if (rc.IsOk)
                {
                    result = property.FromByteBuff(buff, startIndex);
                    rc = result as ErrorsProf;
                    // A property may return either error type; the other type is wrapped so that
                    // the results are handled the same way.
                    if (ReferenceEquals(rc, null)) rc = new ErrorsProf((ErrorsSelrero)result);
                    // The offset advances by the declared size, not by the number of bytes
                    // actually consumed.
                    startIndex += property.ByteBuffSize;
                }
            }
            return rc;
        }

        public T RegNewProperty<T>(INovaxConverter property)
        {
            properties.Add(property);
            // The same instance is returned typed, so a derived type can keep a field that refers
            // to the registered property.
            return (T)(object)property;
        }

        public CustomNovaxTypeHelper()
        {
            properties = new List<INovaxConverter>();
        }
    }
}
