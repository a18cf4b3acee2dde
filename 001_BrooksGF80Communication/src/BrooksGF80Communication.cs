/*
 * Builds request frames for a flow device, writes them over a shared ICommunication link and reads
 * the framed reply back, then hands the bytes to a per-command parser. Each command class pairs a
 * Tx environment with an Rx environment. The Tx side turns a long address, a command code and an
 * optional payload into request bytes. The Rx side's Parse fills typed properties from the reply.
 * GenericTxRx runs one exchange in order: lock the link, clear, write, collect one reply with
 * ReadLongResponse, parse, unlock. Exceptions thrown after the link is locked are caught and
 * become a false result.
 */
using DRASATIX.WPF.Tools.Communication;
using System;
using System.Collections.Generic;

namespace BrooksGF80Communication
{
    /// <summary>
    /// Holds no fields; each call creates its own protocol helper and buffers, so one instance can
    /// serve several devices as long as callers pass the right link and command.
    /// </summary>
    public class BrooksGF80Communication
    {
        // generic command txrx function
        public bool GenericTxRx(ICommunication comm, List<byte> longAddress, CommandBase command, int readUntilTimeoutInMs = 100)
        {
            bool result = false;

            // The lock is taken before the try and released after the catch, so it is released
            // both on success and after any caught exception.
            comm.Lock(nameof(BrooksGF80Communication));
            try
            {
                var protocol = new BrooksGF80Protocol();
                List<byte> response;
                // The request bytes come entirely from the command's TxEnv: its STX, long address,
                // command code and payload, as LongRequest.ToBytes lays them out.
                var txBytes = command.TxEnv.GetLongRequestBytes();

                comm.Clear();
                comm.Write(txBytes.ToArray(), 0, txBytes.Count);
                // The reply is expected to start with five 0xFF preamble bytes, and the same
                // millisecond value bounds the read.
                if (ReadLongResponse(comm, out response, 5, readUntilTimeoutInMs))
                {
                    // Parse receives the whole frame, preambles and checksum included. Any
                    // exception it throws, for example from GetRange on a reply too short for its
                    // fixed offsets, is caught below and leaves result false.
                    result = command.RxEnv.Parse(ref response);
                }
            }
            catch (Exception)
            {
            }
            comm.Unlock(nameof(BrooksGF80Communication));

            return result;
        }

        /// <summary>
        /// Collects one reply frame byte by byte as a small state machine: preamble bytes, a fixed
        /// block of 7 header bytes, a length byte, that many data bytes, then one final byte taken
        /// as the checksum, which ends the frame. Example with 5 preambles and a length byte of 6:
        /// 5 + 7 + 1 + 6 + 1 = 20 bytes in response, and result turns true on the 20th. Every
        /// accepted byte is kept so the parser sees the full frame.
        /// </summary>
        bool ReadLongResponse(ICommunication comm, out List<byte> response, int numOfPreambleBytes = 5, int readUntilTimeoutInMs = 100)
        {
            bool result = false;
            response = new List<byte>();
            byte b = 0;
            int preambleCnt = 0;
            // Counts down from 7 as header bytes arrive; while it is above zero, no byte is taken
            // as the length.
            int dataBeforeByteCnt = 7;  // bytes between the preambles and the data byte count
            // -1 marks that the length byte has not been seen yet. Once set, it holds 0 to 255, so
            // a length of 0 goes straight to the checksum byte.
            int byteCounter = -1;
            int byteCnt = 0;

            // The deadline is fixed once here; the loop checks it only between ReadByte calls, and
            // ReadByte is passed the same millisecond value.
            var till = DateTime.Now.AddMilliseconds(readUntilTimeoutInMs);

            // Callers already hold this lock under the same name when they call in; it is taken
            // again here and released once before returning.
            comm.Lock(nameof(BrooksGF80Communication));
            try
            {
                // Stops as soon as the checksum byte sets result, so bytes after the frame stay
                // unread. On timeout, result stays false and response holds only the partial
                // frame.
                while (!result && DateTime.Now <= till)
                {
                    // A return of zero or less counts as no byte, and the loop polls again until
                    // the deadline.
                    if (comm.ReadByte(out b, readUntilTimeoutInMs) > 0)
                    {
                        // Bytes other than 0xFF are dropped without being stored, both before the
                        // first preamble and between preambles, so stray bytes ahead of the frame
                        // never reach response.
                        if (preambleCnt == 0)
                        {
                            // there can be one or more preambles in the beginning of the frame
                            // when we find the first preamble is when we throw away all previous read bytes, if any
                            if (b == 0xFF)
                            {
                                response.Add(b);
                                preambleCnt++;
                            }
                        }
                        else if (preambleCnt < numOfPreambleBytes)
                        {
                            // second preamble and further
                            if (b == 0xFF)
                            {
                                response.Add(b);
                                preambleCnt++;
                            }
                        }
                        else if (dataBeforeByteCnt > 0)
                        {
                            // read inbetween bytes
                            response.Add(b);
                            // The first byte after the last counted preamble starts this block,
                            // even if it is another 0xFF.
                            dataBeforeByteCnt--;
                        }
                        else if (byteCounter < 0)
                        {
                            // get the data byte count
                            response.Add(b);
                            // The length byte is stored in the frame too and sets how many data
                            // bytes follow; a byte cannot be negative, so this branch runs once
                            // per frame.
                            byteCounter = b;
                        }
                        else if (byteCnt < byteCounter)
                        {
                            // get the data bytes, these will be returned
                            response.Add(b);
                            // Data bytes are only counted here, not interpreted; the parsers find
                            // them later by fixed position.
                            byteCnt++;
                        }
                        else
                        {
                            // get the checksum bytes. We do not want to parse
                            // any checksum here, let the parser handle that.
                            response.Add(b);
                            // Exactly one byte after the data is taken as the checksum, and its
                            // arrival ends the loop; its value is not checked here.
                            result = true;
                        }
                    }
                }
            }
            catch 
            {
            }
            // Reached on completion, on timeout or after a caught exception. A caught exception
            // leaves result false, and response keeps whatever was read.
            comm.Unlock(nameof(BrooksGF80Communication));

            return result;
        }

        // maps to Command 0
        public bool GetUniqueId(ICommunication comm, int serialNumber, out List<byte> longAddress, int readUntilTimeoutInMs = 100)
        {
            // Same exchange, same out value and same result as GetLongAddress.
            return GetLongAddress(comm, serialNumber, out longAddress, readUntilTimeoutInMs);
        }

        // command 0 specific implementation
        public bool GetLongAddress(ICommunication comm, int serialNumber, out List<byte> longAddress, int readUntilTimeoutInMs = 100)
        {
            bool result = false;

            // Set first so the caller gets an empty list, not null, when no frame arrives or an
            // exception is caught before parsing assigns it.
            longAddress = new List<byte>();

            comm.Lock(nameof(BrooksGF80Communication));
            try
            {
                var protocol = new BrooksGF80Protocol();
                // The request is a long frame sent from master to slave and keyed by serialNumber;
                // the null last argument is passed as is to BrooksGF80Protocol.
                var txBytes = protocol.GetUniqueID(serialNumber, BrooksGF80Protocol.FrameE.LongFrame, BrooksGF80Protocol.DirectionE.MasterToSlave, null);

                comm.Clear();
                comm.Write(txBytes, 0, txBytes.Length);
                List<byte> response;
                // Five preambles, as in GenericTxRx, and the caller's timeout.
                if (ReadLongResponse(comm, out response, 5, readUntilTimeoutInMs))
                {
                    int extendedDeviceType;
                    // Only the long address is handed back; the extended device type parsed with
                    // it is dropped.
                    result = protocol.ParseUniqueID(ref response, out extendedDeviceType, out longAddress);
                }
            }
            catch (Exception)
            {
            }
            comm.Unlock(nameof(BrooksGF80Communication));

            return result;
        }

        #region Commands
        /// <summary>
        /// Pairs the request builder with the reply parser for one command. GenericTxRx uses TxEnv
        /// for the bytes to send and RxEnv to parse what comes back, so both must be set before it
        /// is called. Each subclass sets both in its constructor with the same command code.
        /// </summary>
        public class CommandBase
        {
            public TxEnvironmentBase TxEnv { get; set; }
            public RxEnvironmentBase RxEnv { get; set; }

            public CommandBase()
            {
            }
        }

        #region RxEnvironments
        /// <summary>
        /// Base for reply parsers: holds the command code the reply must carry and exposes Parse
        /// for subclasses to override.
        /// </summary>
        public class RxEnvironmentBase : TxRxEnvironmentBase
        {
            /// <summary>
            /// The base parser accepts nothing, so a command whose RxEnv is not a subclass reports
            /// failure. Overrides receive the whole frame read by ReadLongResponse.
            /// </summary>
            public virtual bool Parse(ref List<byte> response)
            {
                return false;
            }

            public RxEnvironmentBase(BrooksGF80Protocol.CommandE command) : base()
            {
                this.Command = command;
            }
        }
        #endregion

        #region TxEnvironments

        /// <summary>
        /// Base for request builders: stores the target long address, frame type and direction, and
        /// combines them with the inherited Command and Data into a LongRequest.
        /// </summary>
        public abstract class TxEnvironmentBase : TxRxEnvironmentBase
        {
            public List<byte> LongAddress { get; private set; }
            public BrooksGF80Protocol.FrameE Frame { get; private set; }
            public BrooksGF80Protocol.DirectionE Direction { get; private set; }

            /// <summary>
            /// The STX byte is recomputed on each call from Frame and Direction; Data stays null
            /// for commands with no payload and is passed on unchanged.
            /// </summary>
            public LongRequest GetLongRequest()
            {
                return new LongRequest(ToSTX(), LongAddress, Command, Data);
            }

            public List<byte> GetLongRequestBytes()
            {
                return GetLongRequest().ToBytes();
            }

            /// <summary>
            /// The address list is kept by reference, so changing the caller's list afterwards
            /// changes the request bytes built later.
            /// </summary>
            public TxEnvironmentBase(List<byte> longAddress,
                          BrooksGF80Protocol.CommandE command,
                          BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame,
                          BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base()
            {
                LongAddress = longAddress;
                Command = command;
                Frame = frame;
                Direction = direction;
            }

            // construct the STX field. It is dependent of frame and communication direction
            // Frame = LongFrame => Bit 7 = 1
            // Frame = ShortFrame => Bit 7 = 0
            // Direction = MasterToSlave => Bit 1 = 1 and Bit 2 = 0
            // Direction = SlaveToMaster => Bit 1 = 1 and Bit 2 = 1
            protected byte ToSTX()
            {
                // Example: LongFrame with MasterToSlave gives 0x80 | 0x02 = 0x82; LongFrame with
                // SlaveToMaster gives 0x80 | 0x06 = 0x86; a short frame from master gives 0x02.
                return (byte)((Frame == BrooksGF80Protocol.FrameE.LongFrame ? 0x80 : 0x00) |
                              (Direction == BrooksGF80Protocol.DirectionE.MasterToSlave ? 0x02 : 0x06));
            }
        }
        #endregion

        #region Tx+Rx base
        /// <summary>
        /// Shared by both sides: Command is the command code and Data the payload; only subclasses
        /// can set either.
        /// </summary>
        public class TxRxEnvironmentBase
        {
            public BrooksGF80Protocol.CommandE Command { get; protected set; }
            /// <summary>
            /// Stays null unless a Tx constructor builds a payload; the Rx classes read reply bytes
            /// from LongResponse instead.
            /// </summary>
            public List<byte> Data { get; protected set; }
        }
        #endregion

        #region Specific classes 
        /// <summary>
        /// Asks for the device's setpoint source; the request carries no payload.
        /// </summary>
        public class CommandGetSetPointSource : CommandBase
        {
            public CommandGetSetPointSource(List<byte> longAddress, BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base()
            {
                BrooksGF80Protocol.CommandE comm = BrooksGF80Protocol.CommandE.GetSetPointSource;
                TxEnv = new Tx(longAddress, comm, frame, direction);
                RxEnv = new Rx(comm);
            }

            public class Tx : TxEnvironmentBase
            {
                public Tx(List<byte> longAddress,
                        BrooksGF80Protocol.CommandE command,
                        BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame,
                        BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base(longAddress, command, frame, direction)
                {
                }
            }

            public class Rx : RxEnvironmentBase
            {
                public BrooksGF80Protocol.SetPointSourceE Source { get; private set; } 
                
                public Rx(BrooksGF80Protocol.CommandE command) : base(command)
                {
                }

                public override bool Parse(ref List<byte> response)
                {
                    bool result = false;
                    var longResponse = new LongResponse(ref response);
                    // Compares against the fixed enum value, which is the same code the
                    // constructor stored in Command.
                    if (longResponse.IsCheckSumValid() && longResponse.Command == (byte)BrooksGF80Protocol.CommandE.GetSetPointSource)
                    {
                        // Data[2] is the first byte past the two leading data bytes. It is cast
                        // straight to the enum, so an unknown byte becomes an unnamed enum value
                        // rather than an error.
                        Source = (BrooksGF80Protocol.SetPointSourceE)longResponse.Data[2];
                        result = true;
                    }
                    return result;
                }
            }
        }

        // command = 1
        // return flow rate in currently chosen unit, 4byte float
        public class CommandGetFlowRate : CommandBase
        {
            public CommandGetFlowRate(List<byte> longAddress, BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base()
            {
                // Flow rate is read with the read-primary-variable code; Rx checks the reply
                // against the same code held in Command.
                BrooksGF80Protocol.CommandE comm = BrooksGF80Protocol.CommandE.ReadPrimaryVariable;
                TxEnv = new Tx(longAddress, comm, frame, direction);
                RxEnv = new Rx(comm);
            }

            public class Tx : TxEnvironmentBase
            {
                public Tx(List<byte> longAddress,
                        BrooksGF80Protocol.CommandE command,
                        BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame,
                        BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base(longAddress, command, frame, direction)
                {
                }
            }

            public class Rx : RxEnvironmentBase
            {
                /// <summary>
                /// double.MinValue marks not read yet; any finite float decoded from the reply is
                /// greater, so Parse can report success by comparing against it.
                /// </summary>
                public double FlowRate { get; private set; } = double.MinValue;

                public Rx(BrooksGF80Protocol.CommandE command) : base(command) { }

                public override bool Parse(ref List<byte> response)
                {
                    // If longResponse.Data holds fewer than 7 bytes, GetRange below throws, and
                    // GenericTxRx catches that as false.
                    var longResponse = new LongResponse(ref response);
                    if (longResponse.IsCheckSumValid()
                        && longResponse.Command == (byte)Command)
                    {
                        // The flow rate is a 4-byte big-endian float after the two leading data
                        // bytes and the unit byte. Example: 42 C8 00 00 reversed gives 100.0.
                        var bytes = longResponse.Data.GetRange(3, 4).ToArray();
                        // convert big endian to little endian
                        Array.Reverse(bytes);
                        FlowRate = BitConverter.ToSingle(bytes, 0);
                    }
                    // True only once a value has been decoded; four bytes that decode to NaN also
                    // compare false here.
                    return FlowRate > double.MinValue;
                }
            }
        }

        /// <summary>
        /// Writes a flow setpoint with its unit, then reads back the setpoint and unit the device
        /// reports.
        /// </summary>
        public class CommandSetFlowRateSetPoint : CommandBase
        {
            public CommandSetFlowRateSetPoint(List<byte> longAddress,
                                              double setPoint,
                                              BrooksGF80Protocol.FlowRateUnitE setPointUnit,
                                              BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, 
                                              BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base()
            {
                BrooksGF80Protocol.CommandE comm = BrooksGF80Protocol.CommandE.WriteSetpointInPercentOrSelectedUnits;
                TxEnv = new Tx(longAddress, comm, setPoint, setPointUnit, frame, direction);
                RxEnv = new Rx(comm);
            }

            public class Tx : TxEnvironmentBase
            {
                public double SetPoint { get; private set; } = double.MinValue;

                public Tx(List<byte> longAddress,
                        BrooksGF80Protocol.CommandE command,
                        double setPoint,
                        BrooksGF80Protocol.FlowRateUnitE setPointUnit,
                        BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame,
                        BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base(longAddress, command, frame, direction)
                {
                    SetPoint = setPoint;

                    // The double is narrowed to a 4-byte float before sending, so extra precision
                    // is lost. For example, 100.0 gives 00 00 C8 42 on a little-endian host and 42
                    // C8 00 00 after the reverse.
                    var bytes = BitConverter.GetBytes((float)SetPoint);
                    if (BitConverter.IsLittleEndian)
                    {
                        // convert little endian to big endian
                        Array.Reverse(bytes);
                    }

                    // Payload layout is one unit byte followed by the four float bytes, five bytes
                    // in all; for example, unit u and 100.0 give u 42 C8 00 00.
                    Data = new List<byte>();
                    Data.Add((byte)setPointUnit);
                    Data.AddRange(bytes);
                }
            }

            public class Rx : RxEnvironmentBase
            {
                public double SetPoint { get; private set; } = double.MinValue;
                public BrooksGF80Protocol.FlowRateUnitE SetPointUnit { get; private set; }

                public Rx(BrooksGF80Protocol.CommandE command) : base(command) { }

                public override bool Parse(ref List<byte> response)
                {
                    var longResponse = new LongResponse(ref response);
                    if (longResponse.IsCheckSumValid()
                        && longResponse.Command == (byte)Command)
                    {
                        // The echoed unit sits at Data[7] and the float at Data[8..11], so Data
                        // needs at least 12 bytes or GetRange throws.
                        SetPointUnit = (BrooksGF80Protocol.FlowRateUnitE)longResponse.Data[7];
                        var bytes = longResponse.Data.GetRange(8, 4).ToArray();
                        // convert big endian to little endian
                        Array.Reverse(bytes);
                        SetPoint = BitConverter.ToSingle(bytes, 0);
                    }
                    // Success depends only on a decoded setpoint; the unit alone does not count.
                    return SetPoint > double.MinValue;
                }
            }
        }

        /// <summary>
        /// Selects where the device takes its setpoint from, sending the source as a one-byte
        /// payload and reading it back from the reply.
        /// </summary>
        public class CommandSetSetPointSource : CommandBase
        {
            public CommandSetSetPointSource(List<byte> longAddress,
                                BrooksGF80Protocol.SetPointSourceE setPointSource,
                                BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, 
                                BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base()
            {
                BrooksGF80Protocol.CommandE comm = BrooksGF80Protocol.CommandE.SetSetPointSource;
                TxEnv = new Tx(longAddress, comm, setPointSource, frame, direction);
                RxEnv = new Rx(comm);
            }

            public class Tx : TxEnvironmentBase
            {
                public BrooksGF80Protocol.SetPointSourceE SetPointSource { get; private set; }

                public Tx(List<byte> longAddress,
                        BrooksGF80Protocol.CommandE command,
                        BrooksGF80Protocol.SetPointSourceE setPointSource,
                        BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, 
                        BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base(longAddress, command, frame, direction)
                {
                    
                    SetPointSource = setPointSource;
                    Data = new List<byte>();
                    // The enum is cast to a single byte, so only its low eight bits reach the
                    // device.
                    Data.Add((byte)SetPointSource);
                }
            }

            public class Rx : RxEnvironmentBase
            {
                public BrooksGF80Protocol.SetPointSourceE SetPointSource { get; private set; }

                public Rx(BrooksGF80Protocol.CommandE command) : base(command)
                {
                }

                public override bool Parse(ref List<byte> response)
                {
                    bool result = false;
                    var longResponse = new LongResponse(ref response);
                    // Success needs a valid checksum and the set-source command code; the echoed
                    // source is then taken from Data[2].
                    if (longResponse.IsCheckSumValid() && longResponse.Command == (byte)BrooksGF80Protocol.CommandE.SetSetPointSource)
                    {
                        SetPointSource = (BrooksGF80Protocol.SetPointSourceE)longResponse.Data[2];
                        result = true;
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Selects the flow reference and flow unit, sending both as a two-byte payload.
        /// </summary>
        public class CommandSelectFlowUnit : CommandBase
        {
            public CommandSelectFlowUnit(List<byte> longAddress,
                                    BrooksGF80Protocol.FlowReferenceE flowReference,
                                    BrooksGF80Protocol.FlowRateUnitE flowRateUnit,
                                    BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, 
                                    BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base()
            {
                BrooksGF80Protocol.CommandE comm = BrooksGF80Protocol.CommandE.SelectFlowUnit;
                TxEnv = new Tx(longAddress, comm, flowReference, flowRateUnit, frame, direction);
                RxEnv = new Rx(comm);
            }

            public class Tx : TxEnvironmentBase
            {
                public BrooksGF80Protocol.FlowReferenceE FlowReference { get; private set; } = BrooksGF80Protocol.FlowReferenceE.Undefined;
                public BrooksGF80Protocol.FlowRateUnitE FlowRateUnit { get; private set; }

                public Tx(List<byte> longAddress,
                        BrooksGF80Protocol.CommandE command,
                        BrooksGF80Protocol.FlowReferenceE flowReference,
                        BrooksGF80Protocol.FlowRateUnitE flowRateUnit,
                        BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, 
                        BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base(longAddress, command, frame, direction)
                {
                    FlowReference = flowReference;
                    FlowRateUnit = flowRateUnit;

                    // Payload order is reference first, then unit; the reply carries them back at
                    // Data[2] and Data[3].
                    Data = new List<byte>();
                    Data.Add((byte)FlowReference);
                    Data.Add((byte)FlowRateUnit);
                }
            }

            public class Rx : RxEnvironmentBase
            {
                /// <summary>
                /// Starts as Undefined and is replaced only when the reply passes both the checksum
                /// and command checks.
                /// </summary>
                public BrooksGF80Protocol.FlowReferenceE FlowReference { get; private set; } = BrooksGF80Protocol.FlowReferenceE.Undefined;
                public BrooksGF80Protocol.FlowRateUnitE FlowRateUnit { get; private set; }

                public Rx(BrooksGF80Protocol.CommandE command) : base(command)
                {
                }

                public override bool Parse(ref List<byte> response)
                {
                    bool result = false;
                    var longResponse = new LongResponse(ref response);
                    if (longResponse.IsCheckSumValid() && longResponse.Command == (byte)BrooksGF80Protocol.CommandE.SelectFlowUnit)
                    {
                        FlowReference = (BrooksGF80Protocol.FlowReferenceE)longResponse.Data[2];
                        FlowRateUnit = (BrooksGF80Protocol.FlowRateUnitE)longResponse.Data[3];
                        result = true;
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Reads the device's standard temperature and pressure, each as a unit byte followed by a
        /// big-endian float.
        /// </summary>
        public class CommandGetStandardPressureAndStandardTemperature : CommandBase
        {
            public CommandGetStandardPressureAndStandardTemperature(List<byte> longAddress,
                                                            BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, 
                                                            BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base()
            {
                BrooksGF80Protocol.CommandE comm = BrooksGF80Protocol.CommandE.ReadStandardTemperatureAndPressure;
                TxEnv = new Tx(longAddress, comm, frame, direction);
                RxEnv = new Rx(comm);
            }

            public class Tx : TxEnvironmentBase
            {
                public Tx(List<byte> longAddress,
                          BrooksGF80Protocol.CommandE command,
                          BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, 
                          BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base(longAddress, command, frame, direction)
                {
                    
                }
            }

            public class Rx : RxEnvironmentBase
            {
                public BrooksGF80Protocol.PressureUnitE PressureUnit { get; private set; }
                public double Pressure { get; private set; } = double.MinValue;
                public BrooksGF80Protocol.TemperatureUnitE TemperatureUnit { get; private set; }
                public double Temperature { get; private set; } = double.MinValue;
                
                public Rx(BrooksGF80Protocol.CommandE command) : base(command)
                {
                }

                public override bool Parse(ref List<byte> response)
                {
                    var longResponse = new LongResponse(ref response);
                    if (longResponse.IsCheckSumValid() && longResponse.Command == (byte)Command)
                    {
                        // Layout read here: Data[2] is the temperature unit, Data[3..6] the
                        // temperature, Data[7] the pressure unit and Data[8..11] the pressure, so
                        // Data must hold at least 12 bytes.
                        TemperatureUnit = (BrooksGF80Protocol.TemperatureUnitE)longResponse.Data[2];
                        var tb = longResponse.Data.GetRange(3, 4).ToArray();
                        Array.Reverse(tb);
                        Temperature = BitConverter.ToSingle(tb, 0);
                        PressureUnit = (BrooksGF80Protocol.PressureUnitE)longResponse.Data[7];
                        var pb = longResponse.Data.GetRange(8, 4).ToArray();
                        Array.Reverse(pb);
                        Pressure = BitConverter.ToSingle(pb, 0);
                    }
                    // Both values must have been decoded; since both start at double.MinValue, a
                    // failed check leaves the result false.
                    return Temperature > double.MinValue && Pressure > double.MinValue;
                }
            }
        }

        /// <summary>
        /// Reads the setpoint twice, once in percent and once in the selected unit, each preceded
        /// by its unit byte.
        /// </summary>
        public class CommandGetFlowRateSetPoint : CommandBase
        {
            public CommandGetFlowRateSetPoint(List<byte> longAddress,
                                              BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, 
                                              BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base()
            {
                BrooksGF80Protocol.CommandE comm = BrooksGF80Protocol.CommandE.ReadSetpointInPercentAndndSelectedUnits;
                TxEnv = new Tx(longAddress, comm, frame, direction);
                RxEnv = new Rx(comm);
            }

            public class Tx : TxEnvironmentBase
            {
                public Tx(List<byte> longAddress,
                          BrooksGF80Protocol.CommandE command,
                          BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, 
                          BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base(longAddress, command, frame, direction)
                { 
                }
            }

            public class Rx : RxEnvironmentBase
            {
                public BrooksGF80Protocol.FlowRateUnitE SetPointPercentUnit {  get; private set; }
                public double PercentSetPoint { get; private set; } = double.MinValue;
                public BrooksGF80Protocol.FlowRateUnitE SetPointUnit { get; private set; }
                public double SetPoint { get; private set; } = double.MinValue;

                public Rx(BrooksGF80Protocol.CommandE command) : base(command)
                {
                }

                public override bool Parse(ref List<byte> response)
                {
                    var longResponse = new LongResponse(ref response);
                    if (longResponse.IsCheckSumValid() && longResponse.Command == (byte)Command)
                    {
                        // Same 12-byte layout as the standard temperature and pressure reply: a
                        // unit at 2, a float at 3..6, a unit at 7 and a float at 8..11.
                        SetPointPercentUnit = (BrooksGF80Protocol.FlowRateUnitE)longResponse.Data[2];
                        var bs = longResponse.Data.GetRange(3, 4).ToArray();
                        Array.Reverse(bs);
                        PercentSetPoint = BitConverter.ToSingle(bs, 0);
                        SetPointUnit = (BrooksGF80Protocol.FlowRateUnitE)longResponse.Data[7];
                        bs = longResponse.Data.GetRange(8, 4).ToArray();
                        Array.Reverse(bs);
                        SetPoint = BitConverter.ToSingle(bs, 0);
                    }
                    // Both the percent and the unit setpoint must be decoded for success.
                    return PercentSetPoint > double.MinValue && SetPoint > double.MinValue;
                }
            }
        }

        // command = 38
        // return true if the configuration changed bit in the status byte is cleared
        public class CommandResetConfigurationChangedFlag : CommandBase
        {
            public CommandResetConfigurationChangedFlag(List<byte> longAddress,
                                                        BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, 
                                                        BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base()
            {
                BrooksGF80Protocol.CommandE comm = BrooksGF80Protocol.CommandE.ResetConfigurationChangedFlag;
                TxEnv = new Tx(longAddress, comm, frame, direction);
                RxEnv = new Rx(comm);
            }

            public class Tx : TxEnvironmentBase
            {
                public Tx(List<byte> longAddress,
                        BrooksGF80Protocol.CommandE command,
                        BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, 
                        BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base(longAddress, command, frame, direction)
                {
                }
            }

            public class Rx : RxEnvironmentBase
            {
                public Rx(BrooksGF80Protocol.CommandE command) : base(command)
                {
                }

                public override bool Parse(ref List<byte> response)
                {
                    bool result = false;
                    var longResponse = new LongResponse(ref response);
                    if (longResponse.IsCheckSumValid() && longResponse.Command == (byte)BrooksGF80Protocol.CommandE.ResetConfigurationChangedFlag)
                    {
                        // Only bit 6 (0x40) of Data[1] is tested. For example, 0x40 or 0x50 there
                        // gives false and 0x10 gives true; Data[0] is not examined.
                        result = (longResponse.Data[1] & 0x40) == 0;
                    }
                    return result;
                }
            }
        }

        // return true if both flow rate and temperature were read
        public class CommandGetFlowRateAndTemperature : CommandBase
        {
            public CommandGetFlowRateAndTemperature(List<byte> longAddress,
                                                    BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, 
                                                    BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base()
            {
                BrooksGF80Protocol.CommandE comm = BrooksGF80Protocol.CommandE.ReadCurrentAndAllDynamicVariables;
                TxEnv = new Tx(longAddress, comm, frame, direction);
                RxEnv = new Rx(comm);
            }

            public class Tx : TxEnvironmentBase
            {
                public Tx(List<byte> longAddress,
                        BrooksGF80Protocol.CommandE command,
                        BrooksGF80Protocol.FrameE frame = BrooksGF80Protocol.FrameE.LongFrame, 
                        BrooksGF80Protocol.DirectionE direction = BrooksGF80Protocol.DirectionE.MasterToSlave) : base(longAddress, command, frame, direction)
                {
                }
            }

            /// <summary>
            /// Reads flow rate and temperature from the dynamic-variables reply at fixed offsets;
            /// Data[2..5] are skipped.
            /// </summary>
            public class Rx : RxEnvironmentBase
            {
                public BrooksGF80Protocol.FlowRateUnitE FlowRateUnit { get; private set; }
                public BrooksGF80Protocol.TemperatureUnitE TemperatureUnit { get; private set; }
                public double FlowRate { get; private set; } = double.MinValue;
                public double Temperature { get; private set; } = double.MinValue;

                public Rx(BrooksGF80Protocol.CommandE command) : base(command)
                {
                }

                public override bool Parse(ref List<byte> response)
                {
                    var longResponse = new LongResponse(ref response);
                    if (longResponse.IsCheckSumValid() && longResponse.Command == (byte)Command)
                    {
                        // Layout read here: Data[6] is the flow unit, Data[7..10] the flow rate,
                        // Data[11] the temperature unit and Data[12..15] the temperature, so Data
                        // must hold at least 16 bytes.
                        FlowRateUnit = (BrooksGF80Protocol.FlowRateUnitE)longResponse.Data[6];
                        var fb = longResponse.Data.GetRange(7, 4).ToArray();
                        Array.Reverse(fb);
                        FlowRate = BitConverter.ToSingle(fb, 0);
                        TemperatureUnit = (BrooksGF80Protocol.TemperatureUnitE)longResponse.Data[11];
                        var tb = longResponse.Data.GetRange(12, 4).ToArray();
                        Array.Reverse(tb);
                        Temperature = BitConverter.ToSingle(tb, 0);
                    }
                    // Each value must have been decoded; the unit bytes alone do not decide the
                    // result.
                    return FlowRate > double.MinValue && Temperature > double.MinValue;
                }
            }
        }

        #endregion Specific classes

        #endregion Commands
    }

    
}
