/*
 * Drives a step-motor controller over a LockableSerialPort with fixed 9-byte TMCL frames. SendCmd
 * builds and writes a request, and a GetResult overload waits and reads the 9-byte reply, so every
 * send is followed by exactly one read to keep requests and replies in step. SendCmdWithCheck
 * pairs the two, and the higher-level methods chain such pairs, skipping the remaining steps after
 * the first failed reply. Initialize and ZeroPosition run command sequences from a deserialized
 * PresetInitialization file or, for Initialize, built-in defaults, with a homing move and poll
 * between the two halves. The move and position methods convert between percent, angle, full steps
 * and microstep positions, where a position equals 2^mode × steps per turn × turns.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using DRASATIX.WPF.Tools.Communication;
using EldeTra.MVVM.Instruments.DRASATIX.StepMotor;
using DRASATIX.WPF.Tools.File;

namespace EldeTra.MVVM.StepMotor
{
    /// <summary>
    /// Every member is static and takes the port as an argument, so the class keeps no state
    /// between calls; state lives on the controller and in the port's buffer.
    /// </summary>
    public class ComStepMotor
    {
        /// <summary>
        /// Command opcodes, placed in byte 1 of the request frame by SendCmd; preset steps put
        /// their own opcode numbers into the same slot.
        /// </summary>
        public static byte TMCL_ROR = 1;
        public static byte TMCL_ROL = 2;
        public static byte TMCL_MST = 3;
        public static byte TMCL_MVP = 4;
        public static byte TMCL_SAP = 5;
        public static byte TMCL_GAP = 6;
        public static byte TMCL_STAP = 7;
        public static byte TMCL_RSAP = 8;
        public static byte TMCL_SGP = 9;
        public static byte TMCL_GGP = 10;
        public static byte TMCL_STGP = 11;
        public static byte TMCL_RSGP = 12;
        public static byte TMCL_RFS = 13;
        public static byte TMCL_SIO = 14;
        public static byte TMCL_GIO = 15;
        public static byte TMCL_SCO = 30;
        public static byte TMCL_GCO = 31;
        public static byte TMCL_CCO = 32;
        public static byte TMCL_GFV = 136;	// get firmware version
        public static byte TMCL_APPL_STOP = 128;
        public static byte TMCL_APPL_RUN = 129;
        public static byte TMCL_APPL_RESET = 131;
        //TMCL type_number
        public static byte MVP_ABS = 0;	// moves the motor to an absolute position
        public static byte MVP_REL = 1;	// moves the motor relative to the current position
        public static byte MVP_COORD = 2;
        /// <summary>
        /// Type values for TMCL_RFS, which would go into byte 2 of the frame.
        /// </summary>
        public static byte RFS_START = 0;
        public static byte RFS_STOP = 1;
        public static byte RFS_STATUS = 2;
        public static byte FALSE = 0;
        public static byte TRUE = 1;
        /// <summary>
        /// Result codes of GetResult and SendCmdWithCheck; the shown GetResult overloads return
        /// only TMCL_RESULT_OK or TMCL_RESULT_CHECKSUM_ERROR, the latter also for a short read.
        /// </summary>
        public static byte TMCL_RESULT_OK = 0;
        public static byte TMCL_RESULT_NOT_READY = 1;
        public static byte TMCL_RESULT_CHECKSUM_ERROR = 2;
        /// <summary>
        /// Normal command without in and output data
        /// </summary>
        /// 
        /// <param name="address">Target channel (application) number</param>
        /// <param name="command">TMCL command</param>
        /// <param name="type">Type (command specific)</param>
        /// <param name="motor">motor or bank number (command specific)</param>
        /// <param name="value">command specific</param>
        public static byte SendCmdWithCheck(LockableSerialPort serialPort, byte address, byte command, byte type, byte motor, int value)
        {
            byte status = 0;
            byte addressResponse = 0;
            int returnStatus = 0;
            // The reply's address, status byte and value land in locals and are dropped, so the
            // result only tells whether a full 9-byte reply with a matching checksum arrived, not
            // what status the controller reported.
            SendCmd(serialPort, address, command, type, motor, value);
            return GetResult(serialPort, ref addressResponse, ref status, ref returnStatus);
        }

        public static void SendCmd(LockableSerialPort serialPort, byte address, byte command, byte type, byte motor, int value)
        {
            // Frame layout: address, command, type, motor or bank, value as four big-endian bytes,
            // then checksum. Example: -64000 is 0xFFFF0600 in two's complement, so bytes 4–7 are
            // FF FF 06 00, since the arithmetic shifts keep the sign bits.
            byte[] AKtiv = new byte[9];
            AKtiv[0] = address;
            AKtiv[1] = command;
            AKtiv[2] = type;
            AKtiv[3] = motor;
            AKtiv[4] = (byte)(value >> 24);
            AKtiv[5] = (byte)(value >> 16);
            AKtiv[6] = (byte)(value >> 8);
            AKtiv[7] = (byte)(value & 0xff);
            AKtiv[8] = 0;
            // The checksum is the sum of bytes 0–7 kept to its low 8 bits by the byte cast; for
            // address 0, GAP (6), type 1 and all other bytes 0 it is 7.
            for (int i = 0; i < 8; i++)
                AKtiv[8] = ((byte)((int)AKtiv[8] + (int)AKtiv[i]));
            serialPort.Write(AKtiv, 0, AKtiv.Length);
        }

        public static byte GetResult(LockableSerialPort serialPort, ref byte address, ref byte status, ref int value)
        {
            byte[] antw = new byte[9];
            // The fixed 100 ms pause gives the controller time to answer before the read; every
            // call of either overload therefore costs at least that long, which sets the pace of
            // the polling loops below.
            Thread.Sleep(100);
            // cnt is the number of bytes the port returned; fewer than 9 counts as failure below,
            // whatever the checksum says.
            int cnt = serialPort.ReadByte(antw, 0, 9);
            byte CHSum = 0x00;
            for (int i = 0; i < 8; i++)
                CHSum = (byte)((int)CHSum + (int)antw[i]);

            if (cnt != 9 || CHSum != antw[8])
            {
                // Invalid checksum
                return TMCL_RESULT_CHECKSUM_ERROR;
            }
            else
            {
                // The ref outputs are written only on success; on failure they keep whatever the
                // caller passed in.
                address = antw[0];
                status = antw[2];
                // Bytes 4–7 are joined big-endian; shifting byte 4 by 24 puts its top bit in the
                // int sign bit, so FF FF 06 00 decodes back to -64000.
                value = (int)antw[4] << 24 | (int)antw[5] << 16 | (int)antw[6] << 8 | (int)antw[7];
                return TMCL_RESULT_OK;
            }
        }

        /// <summary>
        /// Raw variant: appends all 9 reply bytes to result without clearing it and without
        /// checking the checksum, so only a short read yields TMCL_RESULT_CHECKSUM_ERROR.
        /// </summary>
        public static byte GetResult(LockableSerialPort serialPort, ref List<byte> result)
        {
            byte[] antw = new byte[9];
            Thread.Sleep(100);
            int cnt = serialPort.ReadByte(antw, 0, 9);

            if (cnt == 9)
            {
                result.AddRange(antw);
                return TMCL_RESULT_OK;
            }
            return TMCL_RESULT_CHECKSUM_ERROR;
        }

        public static bool GetModelAndFWVersion(LockableSerialPort serialPort, ref string model, ref string fwVersion)
        {
            bool ok = false;
            List<byte> antw = new List<byte>();
            SendCmd(serialPort, 0, ComStepMotor.TMCL_GFV, 0, 0, 0);
            if (ComStepMotor.GetResult(serialPort, ref antw) == ComStepMotor.TMCL_RESULT_OK)
            {
                ASCIIEncoding encode = new ASCIIEncoding();
                // Reply bytes 1–4 and 5–8 are each read as four ASCII characters; these GetRange
                // indexes rely on antw having started empty, and model and fwVersion stay
                // untouched when the reply is short.
                model = encode.GetString(antw.GetRange(1, 4).ToArray());
                fwVersion = encode.GetString(antw.GetRange(5, 4).ToArray());
                ok = true;
            }
            return ok;
        }


        public static bool GetMicroStepResolution(LockableSerialPort serialPort, ref int mode, ref int uStepsResolution)
        {
            bool ok = false;
            List<byte> antw = new List<byte>();
            byte status = 0;
            byte addressResponse = 0;
            int returnStatus = 0;

            // Reads axis parameter 140 of motor 0; the returned value is the mode, and the
            // resolution is 2 to that power, so a mode of 5 gives 32 microsteps.
            SendCmd(serialPort, 0, ComStepMotor.TMCL_GAP, 140, 0, 0);
            if (ComStepMotor.GetResult(serialPort, ref addressResponse, ref status, ref returnStatus) == ComStepMotor.TMCL_RESULT_OK)
            {
                mode = returnStatus;
                uStepsResolution = (int)Math.Pow(2, returnStatus);
                ok = true;
            }
            return ok;
        }

        public static bool SetMicroStepResolution(LockableSerialPort serialPort, int mode)
        {
            bool ok = false;
            List<byte> antw = new List<byte>();
            byte status = 0;
            byte addressResponse = 0;
            int returnStatus = 0;

            // Writes mode into axis parameter 140 and, only if that reply was valid, sends
            // TMCL_STAP for the same parameter; success needs both replies.
            SendCmd(serialPort, 0, ComStepMotor.TMCL_SAP, 140, 0, mode);
            if (ComStepMotor.GetResult(serialPort, ref addressResponse, ref status, ref returnStatus) == ComStepMotor.TMCL_RESULT_OK)
            {
                SendCmd(serialPort, 0, ComStepMotor.TMCL_STAP, 140, 0, 0);
                ok = (ComStepMotor.GetResult(serialPort, ref addressResponse, ref status, ref returnStatus) == ComStepMotor.TMCL_RESULT_OK);
            }
            return ok;
        }

        public static bool GetSerialNumber(LockableSerialPort serialPort, ref int serialNumber)
        {
            bool ok = false;
            byte status = 0;
            byte addressResponse = 0;
            int returnStatus = 0;

            // The serial number is global parameter 0 of bank 2, passed as the type and motor
            // bytes.
            SendCmd(serialPort, 0, ComStepMotor.TMCL_GGP, 0, 2, 0);
            if (ComStepMotor.GetResult(serialPort, ref addressResponse, ref status, ref returnStatus) == ComStepMotor.TMCL_RESULT_OK)
            {
                serialNumber = returnStatus;
                ok = true;
            }
            return ok;
        }

        public static bool SetSerialNumber(LockableSerialPort serialPort, int serialNumber)
        {
            bool ok = false;
            List<byte> antw = new List<byte>();
            byte status = 0;
            byte addressResponse = 0;
            int returnStatus = 0;

            // Same pairing as SetMicroStepResolution: set global parameter 0 in bank 2, then send
            // TMCL_STGP for it only after a valid first reply.
            SendCmd(serialPort, 0, ComStepMotor.TMCL_SGP, 0, 2, serialNumber);
            if (ComStepMotor.GetResult(serialPort, ref addressResponse, ref status, ref returnStatus) == ComStepMotor.TMCL_RESULT_OK)
            {
                SendCmd(serialPort, 0, ComStepMotor.TMCL_STGP, 0, 2, 0);
                ok = (ComStepMotor.GetResult(serialPort, ref addressResponse, ref status, ref returnStatus) == ComStepMotor.TMCL_RESULT_OK);
            }
            return ok;
        }

        /// <summary>
        /// Homing sequence. Returns true only if every reply arrived intact; after the first
        /// failure later steps are skipped because each one is guarded by ok.
        /// </summary>
        public static bool Initialize(LockableSerialPort serialPort, string initConfigPath)
        {
            bool ok = true;
            PresetInitialization preset = null;
            if (!String.IsNullOrEmpty(initConfigPath))
            {
                try
                {
                    // Any exception while loading leaves preset null, which selects the built-in
                    // default steps below instead of failing the call.
                    preset = FileSerializerBase.Deserialize<PresetInitialization>(initConfigPath, new PresetInitialization(PresetInitialization.ScriptE.FindHome), true);
                }
                catch (System.Exception)
                {
                    preset = null;
                }
            }

            // A preset with an empty list counts the same as no preset, and each half decides on
            // its own, so a file with only after-steps still runs the default before-steps.
            if ((preset != null) && (preset.StepsBeforeFindHomeLoop.Count > 0))
            {
                // The loop keeps iterating after a failure but sends nothing more, since each send
                // is guarded by ok.
                foreach (var step in preset.StepsBeforeFindHomeLoop)
                {
                    if (ok)
                    {
                        // The opcode is cast through int to byte, so only its low 8 bits reach the
                        // frame.
                        ok = (SendCmdWithCheck(serialPort, step.Address, (byte)(int)step.OpCode, step.OpType, step.Motor, step.Value) == ComStepMotor.TMCL_RESULT_OK);
                    }
                }
            }
            else
            {
                //Commands for correct microstepping
                if (ok)
                {
                    // Default pre-homing settings on motor 0: mode 5 into axis parameter 140 (the
                    // one GetMicroStepResolution reads), then values for parameters 4, 5, 6 and 7,
                    // a relative move of +32, and 0 into parameter 138.
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_SAP, 140, 0, 5) == ComStepMotor.TMCL_RESULT_OK);
                }
                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_SAP, 4, 0, 500) == ComStepMotor.TMCL_RESULT_OK);
                }
                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_SAP, 5, 0, 50) == ComStepMotor.TMCL_RESULT_OK);
                }
                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_SAP, 6, 0, 60) == ComStepMotor.TMCL_RESULT_OK);
                }
                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_MVP, ComStepMotor.MVP_REL, 0, +32) == ComStepMotor.TMCL_RESULT_OK);
                }
                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_SAP, 6, 0, 60) == ComStepMotor.TMCL_RESULT_OK);
                }
                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_SAP, 7, 0, 10) == ComStepMotor.TMCL_RESULT_OK);
                }
                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_SAP, 138, 0, 0) == ComStepMotor.TMCL_RESULT_OK);
                }

                //Set up STALL defaults
                if (ok)
                {
                    // Writes parameters 173 and 174 with 1 and 0.
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_SAP, 173, 0, 1) == ComStepMotor.TMCL_RESULT_OK);
                }
                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_SAP, 174, 0, 0) == ComStepMotor.TMCL_RESULT_OK);
                }
            }
            if (ok)
            {
                // Runs whether the preset or the defaults were used: parameter 6 is set to 50
                // before the homing move.
                ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_SAP, 6, 0, 50) == ComStepMotor.TMCL_RESULT_OK);
            }


            if (ok)
            {
                // A relative move of -64000 microsteps; at mode 5 and 200 steps per turn that is
                // 64000 / 6400 = 10 turns.
                ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_MVP, ComStepMotor.MVP_REL, 0, -64000) == ComStepMotor.TMCL_RESULT_OK);
            }
            if (ok)
            {
                byte status = 0;
                byte addressResponse = 0;
                int returnStatus = 0;
                // Polls parameter 8 until it reads 1. There is no iteration limit: the loop ends
                // only on a value of 1 or an invalid reply, each pass taking at least 100 ms from
                // GetResult's pause.
                do
                {
                    //Check if endswitch reached
                    SendCmd(serialPort, 0, ComStepMotor.TMCL_GAP, 8, 0, 0);
                    ok = (ComStepMotor.GetResult(serialPort, ref addressResponse, ref status, ref returnStatus) == ComStepMotor.TMCL_RESULT_OK);
                } while (ok && (returnStatus != 1));
            }

            // After-homing steps, with the same preset-or-default choice as before the loop.
            if ((preset != null) && (preset.StepsAfterFindHomeLoop.Count > 0))
            {
                foreach (var step in preset.StepsAfterFindHomeLoop)
                {
                    if (ok)
                    {
                        ok = (SendCmdWithCheck(serialPort, step.Address, (byte)(int)step.OpCode, step.OpType, step.Motor, step.Value) == ComStepMotor.TMCL_RESULT_OK);
                    }
                }
            }
            else
            {
                if (ok)
                {
                    // Default post-homing: parameter 6 to 100, stop the motor, read parameter 1,
                    // write 0 into parameter 1 so the current point becomes position zero, then
                    // read it again. Only reply validity is checked; the read values are dropped.
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_SAP, 6, 0, 100) == ComStepMotor.TMCL_RESULT_OK);
                }
                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_MST, 0, 0, 0) == ComStepMotor.TMCL_RESULT_OK);
                }

                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_GAP, 1, 0, 0) == ComStepMotor.TMCL_RESULT_OK);
                }
                if (ok)
                {
                    //Set Home
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_SAP, 1, 0, 0) == ComStepMotor.TMCL_RESULT_OK);
                }
                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_GAP, 1, 0, 0) == ComStepMotor.TMCL_RESULT_OK);
                }
            }

            // After any failure a stop is sent and its 9-byte reply is read, so no answer is
            // left on the port.
            if (!ok)
            {
                SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_MST, 0, 0, 0);
            }
            // The stop's own result does not change the returned value, which stays false after a
            // failure.
            return ok;
        }

        /// <summary>
        /// Runs only the preset's two step lists, with no homing move or poll between them. With no
        /// path, a failed load or empty lists, no command is sent and the method returns true.
        /// </summary>
        public static bool ZeroPosition(LockableSerialPort serialPort, string initConfigPath)
        {
            bool ok = true;
            PresetInitialization preset = null;
            if (!String.IsNullOrEmpty(initConfigPath))
            {
                try
                {
                    preset = FileSerializerBase.Deserialize<PresetInitialization>(initConfigPath, new PresetInitialization(PresetInitialization.ScriptE.ZeroPosition), true);
                }
                catch (System.Exception)
                {
                    preset = null;
                }
            }

            if ((preset != null) && (preset.StepsBeforeFindHomeLoop.Count > 0))
            {
                foreach (var step in preset.StepsBeforeFindHomeLoop)
                {
                    if (ok)
                    {
                        ok = (SendCmdWithCheck(serialPort, step.Address, (byte)(int)step.OpCode, step.OpType, step.Motor, step.Value) == ComStepMotor.TMCL_RESULT_OK);
                    }
                }
            }

            if ((preset != null) && (preset.StepsAfterFindHomeLoop.Count > 0))
            {
                foreach (var step in preset.StepsAfterFindHomeLoop)
                {
                    if (ok)
                    {
                        ok = (SendCmdWithCheck(serialPort, step.Address, (byte)(int)step.OpCode, step.OpType, step.Motor, step.Value) == ComStepMotor.TMCL_RESULT_OK);
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// Clamps position into 0..positionMax, so 60000 becomes 51200 and -5 becomes 0, then sends
        /// an absolute move only if the controller's current position differs.
        /// </summary>
        public static bool GoPosAbsolute(LockableSerialPort serialPort, int position, int positionMax = 51200, bool waitUntilReached = false)
        {
            bool ok = true;
            if (position < 0)
            {
                position = 0;
            }

            if (position > positionMax)
            {
                position = positionMax;
            }

            // The position check costs its own request and reply; an invalid reply there reads as
            // not reached, and the move is sent anyway.
            if (!ComStepMotor.IsPositionReached(serialPort, position))
            {
                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_MVP, ComStepMotor.MVP_ABS, 0, position) == ComStepMotor.TMCL_RESULT_OK);
                }
                // With waitUntilReached the call blocks in WaitUntilReached; otherwise it returns
                // as soon as the move command's reply is valid.
                if (ok && waitUntilReached)
                {
                    ok = ComStepMotor.WaitUntilReached(serialPort, position);
                }
            }
            return ok;
        }

        public static bool GoPosAbsoluteValueInPercent(LockableSerialPort serialPort, double value, int uStepsResolution, int stepsPerTurn = 200, int maxTurnsFor = 8, bool waitUntilReached = false)
        {
            if (value < 0)
            {
                value = 0;
            }

            if (value > 100)
            {
                value = 100;
            }

            // Percent becomes turns: 50 % of maxTurnsFor 8 is 4 turns, which the double overload
            // of GoPosAbsolute turns into 4 × 2^5 × 200 = 25600 at mode 5.
            double valueInSteps = (maxTurnsFor * value / 100);

            // Past this 0..100 clamp no positionMax limit applies, unlike the int overload.
            return ComStepMotor.GoPosAbsolute(serialPort, valueInSteps, uStepsResolution, stepsPerTurn, waitUntilReached);

        }
        public static bool GoPosAbsoluteValueInAngle(LockableSerialPort serialPort, double value, int uStepsResolution, int stepsPerTurn = 200, bool waitUntilReached = false)
        {
            // Degrees become turns, so 90 gives 0.25 turn; no range clamp is applied.
            double valueInSteps = (value / 360);
            return ComStepMotor.GoPosAbsolute(serialPort, valueInSteps, uStepsResolution, stepsPerTurn, waitUntilReached);
        }
        public static bool GoPosAbsoluteValueInSteps(LockableSerialPort serialPort, double value, int uStepsResolution, int stepsPerTurn = 200, bool waitUntilReached = false)
        {
            // Full steps become turns by dividing by stepsPerTurn, which the callee multiplies
            // back, so the position is value × 2^uStepsResolution.
            double valueInSteps = (value / stepsPerTurn);
            return ComStepMotor.GoPosAbsolute(serialPort, valueInSteps, uStepsResolution, stepsPerTurn, waitUntilReached);
        }

        /// <summary>
        /// uStepsResolution is the mode exponent, not the microstep count: position = 2^mode ×
        /// stepsPerTurn × turns, truncated toward zero by the int cast; 0.25 turn at mode 5 and 200
        /// steps gives 1600.
        /// </summary>
        public static bool GoPosAbsolute(LockableSerialPort serialPort, double value, int uStepsResolution, int stepsPerTurn = 200, bool waitUntilReached = false)
        {
            bool ok = true;
            int position = (int)(Math.Pow(2, uStepsResolution) * stepsPerTurn * value);

            if (!ComStepMotor.IsPositionReached(serialPort, position))
            {
                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_MVP, ComStepMotor.MVP_ABS, 0, position) == ComStepMotor.TMCL_RESULT_OK);
                }
                if (ok && waitUntilReached)
                {
                    ok = ComStepMotor.WaitUntilReached(serialPort, position);
                }
            }

            return ok;
        }

        /// <summary>
        /// Fixed scale: 8 turns × 2^5 × 200 = 51200 microsteps for 100 %, the same as the int
        /// overload's default positionMax, so 25 % is 12800.
        /// </summary>
        public static bool GoPosAbsolute(LockableSerialPort serialPort, double percent, bool waitUntilReached = false)
        {
            bool ok = true;
            if (percent < 0)
            {
                percent = 0;
            }

            if (percent > 100)
            {
                percent = 100;
            }

            int turns = 8;
            int uStepsResolutionMax = 5;
            int stepsPerTurn = 200;
            int position = (int)(turns * Math.Pow(2, uStepsResolutionMax) * stepsPerTurn * percent / 100);

            if (!ComStepMotor.IsPositionReached(serialPort, position))
            {
                if (ok)
                {
                    ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_MVP, ComStepMotor.MVP_ABS, 0, position) == ComStepMotor.TMCL_RESULT_OK);
                }
                if (ok && waitUntilReached)
                {
                    ok = ComStepMotor.WaitUntilReached(serialPort, position);
                }
            }

            return ok;
        }

        /// <summary>
        /// Sends a relative move and returns once its reply is valid, without polling for
        /// completion.
        /// </summary>
        public static bool GoPosRelativeNoWait(LockableSerialPort serialPort, int steps)
        {
            bool ok = true;

            if (ok)
            {
                ok = (SendCmdWithCheck(serialPort, 0, ComStepMotor.TMCL_MVP, ComStepMotor.MVP_REL, 0, steps) == ComStepMotor.TMCL_RESULT_OK);
            }

            return ok;
        }

        /// <summary>
        /// True only when the reply is valid and parameter 8 reads 1; an invalid reply is reported
        /// as false, not told apart from not reached.
        /// </summary>
        public static bool IsPositionReached(LockableSerialPort serialPort)
        {
            byte status = 0;
            byte addressResponse = 0;
            int returnStatus = 0;
            SendCmd(serialPort, 0, ComStepMotor.TMCL_GAP, 8, 0, 0);

            return ((ComStepMotor.GetResult(serialPort, ref addressResponse, ref status, ref returnStatus) == ComStepMotor.TMCL_RESULT_OK) && (returnStatus == 1));
        }

        /// <summary>
        /// Compares the actual position read from parameter 1 with position; position is also
        /// written into the request's value bytes.
        /// </summary>
        public static bool IsPositionReached(LockableSerialPort serialPort, int position)
        {
            byte status = 0;
            byte addressResponse = 0;
            int returnStatus = 0;
            //Check actual position
            SendCmd(serialPort, 0, ComStepMotor.TMCL_GAP, 1, 0, position);

            return ((ComStepMotor.GetResult(serialPort, ref addressResponse, ref status, ref returnStatus) == ComStepMotor.TMCL_RESULT_OK) && (returnStatus == position));
        }

        public static bool GetPositionValueInPercent(LockableSerialPort serialPort, ref double value, int uStepsResolution, int stepsPerTurn = 200, int maxTurnsFor = 8, bool waitUntilReached = false)
        {
            bool ok = false;
            int position = 0;
            // -99.99 stays in value when the read fails. On success the position is divided by
            // full scale, then scaled: 25600 at mode 5, 200 steps, 8 turns gives 25600 / 51200 ×
            // 100 = 50.
            value = -99.99;
            if (GetPosition(serialPort, ref position))
            {
                value = position / (maxTurnsFor * Math.Pow(2, uStepsResolution) * stepsPerTurn) * 100;
                ok = true;
            }
            return ok;

        }

        public static bool GetPositionValueInAngle(LockableSerialPort serialPort, ref double value, int uStepsResolution, int stepsPerTurn = 200, bool waitUntilReached = false)
        {
            bool ok = false;
            int position = 0;
            value = -99.99;
            if (GetPosition(serialPort, ref position))
            {
                // 1600 at mode 5 and 200 steps gives 1600 / 6400 × 360 = 90 degrees.
                value = position / (Math.Pow(2, uStepsResolution) * stepsPerTurn) * 360;
                ok = true;
            }
            return ok;
        }
        public static bool GetPositionValueInSteps(LockableSerialPort serialPort, ref double value, int uStepsResolution, int stepsPerTurn = 200, bool waitUntilReached = false)
        {
            bool ok = false;
            int position = 0;
            value = -99.99;
            if (GetPosition(serialPort, ref position))
            {
                // The stepsPerTurn factors cancel, leaving position / 2^mode; 6400 at mode 5 gives
                // 200 full steps.
                value = position / (Math.Pow(2, uStepsResolution) * stepsPerTurn) * stepsPerTurn;
                ok = true;
            }
            return ok;
        }

        public static bool GetPosition(LockableSerialPort serialPort, ref int value)
        {
            bool ok = false;
            byte status = 0;
            byte addressResponse = 0;
            int returnStatus = 0;
            int position = 0;
            // int.MinValue marks a failed read in value; the request carries 0 in its value bytes.
            value = int.MinValue;
            //Check actual position
            SendCmd(serialPort, 0, ComStepMotor.TMCL_GAP, 1, 0, position);

            if (GetResult(serialPort, ref addressResponse, ref status, ref returnStatus) == ComStepMotor.TMCL_RESULT_OK)
            {
                value = returnStatus;
                ok = true;
            }
            return ok;
        }

        public static bool GetPosition(LockableSerialPort serialPort, ref int position, ref double percent)
        {
            byte status = 0;
            byte addressResponse = 0;
            int returnStatus = 0;

            //Check actual position
            SendCmd(serialPort, 0, ComStepMotor.TMCL_GAP, 1, 0, position);

            bool ok = (ComStepMotor.GetResult(serialPort, ref addressResponse, ref status, ref returnStatus) == ComStepMotor.TMCL_RESULT_OK);
            position = returnStatus;
            // Uses the fixed 51200 full scale of the percent overload of GoPosAbsolute, not the
            // controller's current mode; 12800 gives 25.
            percent = position / (8 * Math.Pow(2, 5) * 200) * 100;

            if (!ok)
            {
                // On failure -999 and -99.99 replace the outputs, since returnStatus would still
                // hold its initial 0 and read as position zero.
                position = -999;
                percent = -99.99;
            }
            return ok;
        }

        /// <summary>
        /// Same unbounded poll of parameter 8 as the homing loop in Initialize; position only fills
        /// the request's value bytes and is not compared with the reply.
        /// </summary>
        private static bool WaitUntilReached(LockableSerialPort serialPort, int position)
        {
            bool ok = true;
            byte status = 0;
            byte addressResponse = 0;
            int returnStatus = 0;
            do
            {
                SendCmd(serialPort, 0, ComStepMotor.TMCL_GAP, 8, 0, position);
                ok = (ComStepMotor.GetResult(serialPort, ref addressResponse, ref status, ref returnStatus) == ComStepMotor.TMCL_RESULT_OK);

            } while (ok && (returnStatus != 1));
            return ok;
        }
    }
}
