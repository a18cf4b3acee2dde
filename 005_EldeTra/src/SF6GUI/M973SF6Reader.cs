/*
 * Runs an SF6 measurement on an instrument over a text serial protocol. ExecuteAction with Start
 * and an SF6MeasParam sends the test options and sets MeasStatus to Start. After that, each
 * base-class call to DoAdditionalWork moves the status through frostpoint, purity, results and
 * pump-back by polling query replies, until "pump?" reports 0 and the status becomes Exit. Stop
 * sends control=0 and sets Exit directly. Readers are created only through CreateObject, which
 * returns one only when it ends up Ready.
 */
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using System;
using System.Collections.Generic;

namespace SF6GUI
{
    public class M973SF6Reader : MBasicInstrumentReader
    {
        public class SF6MeasParam
        {
            public bool HumidityTest { get; set; }
            public bool SF6PurityTest { get; set; }
            public bool Recycle { get; set; }
            public bool N2Mode { get; set; }
        }

        public class SF6_Messung_Results
        {
            public double FPatm; //frost point at atmosperic pressure
            public double FPves; //frost point at vessel pressure
            public double Pves; //vessel pressure in Pa
            public double SF6Purity; //sf6 purity in %
            public double PPMV; //ppmv
            public double Flow;
            public double FlowPumpBack;
            public double PvesPumpBack;
            public bool TooDry;

            public bool HumidityTest, SF6PurityTest;

            public string Label;

            public override string ToString()
            {
                // Pressures in Pa are divided by 100000 to print bar with three decimals; for
                // example, Pves 250000 prints as 2.500.
                return
                     "Measurement: " + Label + Environment.NewLine
                    + "FP@atm: " + FPatm + " / FP@VesselP(" + (Pves / 100000.0).ToString("f3") + "): " + FPves + " / Purity: " + SF6Purity + Environment.NewLine
                    + "FlowRate: " + Flow.ToString("f2") + Environment.NewLine
                    + "FlowRate on PumpBack against " + (PvesPumpBack / 100000.0).ToString("f3") + " bar: " + FlowPumpBack.ToString("f2");
            }
        }

        public enum MeasStatusE
        {
            Start,
            MeasuringFrostpoint,
            MeasuringPercent,
            ReadResults,
            PumpBack,
            WaitForPumpBackCompl,
            Exit
        }

        /// <summary>
        /// An Undefined state after construction is promoted to Ready. Any other state that is not
        /// Ready makes this return null.
        /// </summary>
        public static M973SF6Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            M973SF6Reader ret = new M973SF6Reader(iosp, data, debugMode);

            if (ret.State == StateE.Undefined)
            {
                ret.State = MBasicInstrumentReader.StateE.Ready;
            }

            if (ret.State != MBasicInstrumentReader.StateE.Ready)
            {
                return null;
            }

            return ret;
        }

        public List<SF6_Messung_Results> sf6_results = new List<SF6_Messung_Results>();

        /// <summary>
        /// Exit by default, so Check973SF6Status does nothing and never reads _sf6options before
        /// Start() has set it.
        /// </summary>
        public MeasStatusE MeasStatus { get; set; } = MeasStatusE.Exit;

        /// <summary>
        /// Set only in ExecuteAction just before Start(), and read by Start() and the status
        /// checks.
        /// </summary>
        SF6MeasParam _sf6options;

        private M973SF6Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode)
        {
            AddMiniTerm();
        }

        protected override void DoAdditionalWork()
        {
            Check973SF6Status();
        }

        /// <summary>
        /// The blocks are plain ifs in pipeline order, so one call can pass through several states.
        /// For example, ReadResults moves straight through PumpBack to WaitForPumpBackCompl, and
        /// "pump?" is sent in the same call.
        /// </summary>
        private void Check973SF6Status()
        {
            if (MeasStatus == MeasStatusE.Start)
            {
                // double.Parse uses the current culture, and a reply that is not a number makes it
                // throw out of this method.
                double control = double.Parse(SerialPort.WriteAndRead("control?", ConcreteComm.Communication.TerminatorReceive, ConcreteComm.Communication.TerminatorSend, 0, 10));

                // On 0 the instrument is sent control=1 and the status stays Start, so the next
                // call asks again. A reply of 1 or more advances the status, and any other value
                // keeps polling.
                if (control == 0)
                {
					SerialPort.Send("control=1", ConcreteComm.Communication.TerminatorSend);
                }
                else if (control >= 1)
                {
                    MeasStatus = MeasStatusE.MeasuringFrostpoint;
                }
            }
            if (MeasStatus == MeasStatusE.MeasuringFrostpoint)
            {
                // With no humidity test the status moves on at once, and the MeasuringPercent
                // block below runs in this same call.
                if (!_sf6options.HumidityTest)
                {
                    MeasStatus = MeasStatusE.MeasuringPercent;
                }
                // Any other value leaves the status unchanged until a later call.
                if (_data.GetValueInUnitMachine(Instrument973Key.DoneWithDP.ToString()) == 1)
                {
                    MeasStatus = MeasStatusE.MeasuringPercent;
                }
            }
            if (MeasStatus == MeasStatusE.MeasuringPercent)
            {
                if (!_sf6options.SF6PurityTest)
                {
                    MeasStatus = MeasStatusE.ReadResults;
                }
                // Sent on each pass through this block. Only a reply of exactly 1 moves the status
                // to ReadResults.
                double hold = double.Parse(SerialPort.WriteAndRead("SF6VolHold?", ConcreteComm.Communication.TerminatorReceive, ConcreteComm.Communication.TerminatorSend, 0, 10));

                if (hold == 1)
                {
                    MeasStatus = MeasStatusE.ReadResults;
                }
            }
            if (MeasStatus == MeasStatusE.ReadResults)
            {
                MeasStatus = MeasStatusE.PumpBack;
            }
            if (MeasStatus == MeasStatusE.PumpBack)
            {
                MeasStatus = MeasStatusE.WaitForPumpBackCompl;
            }
            if (MeasStatus == MeasStatusE.WaitForPumpBackCompl)
            {
                double pump = double.Parse(SerialPort.WriteAndRead("pump?", ConcreteComm.Communication.TerminatorReceive, ConcreteComm.Communication.TerminatorSend, 0, 10));

                // Only a reply of exactly 0 ends the measurement; anything else keeps polling.
                if (pump == 0)
                {
                    MeasStatus = MeasStatusE.Exit;
                }
            }
        }

        /// <summary>
        /// Returns true only when Start arrives without an SF6MeasParam. Stop returns false, and
        /// any other action does nothing and returns false.
        /// </summary>
        public override bool ExecuteAction(object sender, ActionE action, object data)
        {
            bool unknownAction = false;

            switch (action)
            {
                case ActionE.Start:

                    if (data is SF6MeasParam)
                    {
                        _sf6options = data as SF6MeasParam;
                        Start();
                    }
                    else
                    {
                        unknownAction = true;
                    }

                    break;

                case ActionE.Stop:
                    Stop();
                    break;
            }

            return unknownAction;
        }

        private void Start()
        {
            // Every option is first switched on, then the disabled ones are switched off, so each
            // ends in a known state whatever the instrument held before. HumidityCalMode is reset
            // to 0 and set to 1 only for N2Mode.
            SerialPort.Send("HumidityTest=1", ConcreteComm.Communication.TerminatorSend);
            SerialPort.Send("SF6PurityTest=1", ConcreteComm.Communication.TerminatorSend);
            SerialPort.Send("Recycle=1", ConcreteComm.Communication.TerminatorSend);
            SerialPort.Send("HumidityCalMode=0", ConcreteComm.Communication.TerminatorSend);

            if (!_sf6options.HumidityTest)
            {
                SerialPort.Send("HumidityTest=0", ConcreteComm.Communication.TerminatorSend);
            }
            if (!_sf6options.SF6PurityTest)
            {
				SerialPort.Send("SF6PurityTest=0", ConcreteComm.Communication.TerminatorSend);
            }
            if (!_sf6options.Recycle)
            {
				SerialPort.Send("Recycle=0", ConcreteComm.Communication.TerminatorSend);
            }
            if (_sf6options.N2Mode)
            {
                SerialPort.Send("HumidityCalMode=1", ConcreteComm.Communication.TerminatorSend);
            }

			// Set only after all option commands have been sent.
			MeasStatus = MeasStatusE.Start;
        }

        private void Stop()
        {
            // control=0 is the value the Start state answers with control=1. Setting Exit stops
            // the polling in Check973SF6Status.
            SerialPort.Send("control=0", ConcreteComm.Communication.TerminatorSend);
            MeasStatus = MeasStatusE.Exit;
        }
    }
}
