/*
 * Reads a 16-channel instrument over a serial link. Each channel is queried twice, once with an A
 * command and once with a B command, and the two counts are combined into a raw value on a
 * T12Channel. CreateObject is the entry point: it runs the private constructor, which builds the
 * view model and, when a main window exists, the instrument view whose control panel goes into
 * Section3. Each channel number passes through ExternalToInternalWiring and IntToHex to form its
 * command, and GetCount turns a failed exchange into NaN so that ReadAllChannels can skip that
 * channel. CntA, CntB and allChannels are indexed by the external channel number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Generator;
using EldeTra.MVVM.T12;
using DRASATIX.WPF.Tools.Communication;
using NLog;

namespace EldeTra.MVVM.TB
{
    public class MTBReader : MBasicInstrumentReader
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #region READ-ONLY, UI PROPERTIES, CONFIGURATION

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the ChannelsForDisplay setter
        /// raises a change for "ChannelsForDisplay" without passing it.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
            OnPropertyChanged(args);
        }

        /// <summary>
        /// Kept untyped (an InstrumentView once built), so the reader loads where no WPF is
        /// present.
        /// </summary>
        private object uc;

        /// <summary>
        /// Casts the stored object back. It is null when AddViews never ran, which happens when no
        /// main window exists.
        /// </summary>
        public InstrumentView UC
        {
            get { return (InstrumentView)uc; }
        }
        #endregion

        /// <summary>
        /// These hold the last A and B counts per external channel 0 to 15, and they are assigned
        /// before the NaN check, so after a failed read they hold NaN.
        /// </summary>
        double[] CntA = new double[16];
        double[] CntB = new double[16];
        /// <summary>
        /// The array starts with 16 empty slots. ReadAllChannels writes through each slot, so each
        /// slot must hold a T12Channel before that runs.
        /// </summary>
        T12Channel[] allChannels = new T12Channel[16];

        public ObservableCollection<T12Channel> ChannelsForDisplay
        {
            get { return channelsForDisplay; }
            set
            {
                channelsForDisplay = value;
                RaisePropertyChanged();
            }
        }



        public List<T12Probe> AllProbes = new List<T12Probe>();
        public MT12ChannelConfiguration ChannelConfiguration = new MT12ChannelConfiguration();
        private ObservableCollection<T12Channel> channelsForDisplay = new ObservableCollection<T12Channel>();

        /// <summary>
        /// An Undefined state is promoted to Ready, so a reader whose base constructor set no state
        /// is still handed out. Any other state except Ready makes this return null.
        /// </summary>
        public static MTBReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MTBReader mTBReader = new MTBReader(iosp, data, debugMode);

            if (mTBReader.State == StateE.Undefined)
            {
                mTBReader.State = StateE.Ready;
            }
            if (mTBReader.State != StateE.Ready)
            {
                return null;
            }

            return mTBReader;
        }

        private MTBReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode, false, false)
        {
            VMTBInstrument vmInstrument = new VMTBInstrument(this);
            // The views exist only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews(vmInstrument);
            }
        }

        private void AddViews(VMTBInstrument vmInstrument)
        {
            // Storing the view in uc is what makes UC return it. The control panel is given the
            // view model, the view and this reader.
            InstrumentView view = new InstrumentView(this);
            uc = view;
            VMAddContentControlPanel addControlPanel = new VMAddContentControlPanel(vmInstrument);
            view.AddContent(InstrumentView.ContentSection.Section3,
                new AddContentControlPanel(addControlPanel, view, this));
        }

        /// <summary>
        /// Clears the stored history and tells DV it was cleared. ClearDataKeys does the same and
        /// also empties SingleRead and the channel list.
        /// </summary>
        public void AddKeys()
        {
            _data.History.Clear();
            DV.HistoryCleared();

        }
        private void ClearDataKeys()
        {
            SingleRead.Clear();
            _data.History.Clear();
            DV.HistoryCleared();
            _data.Channels.Clear();
        }

        protected override void DoAdditionalWork()
        {
            OnDataUpdateComplete();
        }

        private void ReadAllChannels()
        {
            for (int i = 0; i < 16; i++)
            {
                CntA[i] = ReadA(i);
                CntB[i] = ReadB(i);
                // Raw is the mean of the A count and the flipped B count. A failed read gives NaN,
                // and the channel then keeps its previous value.
                if (double.IsNaN(CntA[i]) || double.IsNaN(CntB[i]))
                    continue;
                // Example: an A reply of 1000 and a B reply of 4193304 give a flipped B of 4194304
                // - 4193304 = 1000. Raw is then (1000 + 1000) / 2 = 1000, and RawText is "1000 |
                // 1000".
                allChannels[i].Raw = ((CntA[i] + CntB[i]) / 2);
                allChannels[i].RawText = CntA[i].ToString() + " | " + CntB[i].ToString();
            }
        }

        private double ReadA(int channel)
        {
            try
            {
                // External channel 10 is wired to 1 and gives the command "C1A". Channel 0 is
                // wired to 12 and gives "CcA", with a lowercase hex digit.
                return GetCount("C" + IntToHex(channel) + "A");
            }
            catch (Exception)
            {
                // ignored
            }

            return 0;
        }

        private double ReadB(int channel)
        {
            try
            {
                // A NaN from GetCount stays NaN through the subtraction, so the caller still sees
                // the failure.
                return 4194304.0 - GetCount("C" + IntToHex(channel) + "B");
            }
            catch (Exception)
            {
                // ignored
            }

            return 0;
        }

        private double GetCount(string s)
        {
            try
            {
                // Any exception here becomes NaN, so the callers' catch blocks are seldom reached.
                return Convert.ToDouble(SerialPort.WriteAndRead(s,
                    ConcreteComm.Communication.TerminatorSend,
                    ConcreteComm.Communication.TerminatorReceive,
                    3, 1000));
            }
            catch (Exception e)
            {
                Console.WriteLine("GetCount Exception: " + s);
                return double.NaN;
            }
        }

        private string IntToHex(int number)
        {
            // Mapping first means the hex digit names the internal line rather than the channel
            // number the user sees.
            number = ExternalToInternalWiring(number);
            if (number < 10 && number > -1)
                return number.ToString() ?? "";
            if (number == 10)
                return "a";
            if (number == 11)
                return "b";
            if (number == 12)
                return "c";
            if (number == 13)
                return "d";
            if (number == 14)
                return "e";
            if (number == 15)
                return "f";
            return "";
        }

        private int ExternalToInternalWiring(int number)
        {
            // Each of the 16 external numbers maps to a distinct internal one, so no two channels
            // share a command. Any number outside 0 to 15 falls to 0, the same line as external 4.
            switch (number)
            {
                case 7: return 15;
                case 6: return 13;
                case 2: return 4;
                case 3: return 6;
                case 4: return 0;
                case 5: return 2;
                case 1: return 14;
                case 0: return 12;
                case 8: return 5;
                case 9: return 7;
                case 10: return 1;
                case 11: return 3;
                case 12: return 8;
                case 13: return 9;
                case 14: return 10;
                case 15: return 11;
                default: return 0;
            }
        }
    }
}
