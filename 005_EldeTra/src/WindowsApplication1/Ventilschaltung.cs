/*
 * Switches valves through two relay boards on serial ports, named by Dlp1Com and Dlp2Com. Each
 * switching call reaches SetValue, which maps a one-bit code to a four-character pattern for each
 * board. SetValue opens both ports at 9600 baud 8N1, writes the patterns and closes the ports
 * again, so no port stays open between calls. SearchDLP lists the ports whose device answers a
 * probe, and Check tests one configured board.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using EldeTra.Core;
using DRASATIX.WPF.Tools.Communication;

namespace WindowsApplication1
{
    class Ventilschaltung : IVentilschaltung
	{
		/// <summary>
		/// Used as a temporary by Check and SetValue, and set back to null after each call.
		/// </summary>
		private SerialPort dlp1Port;
		private SerialPort dlp2Port;

		/// <summary>
		/// Holds the SetValue code for each channel. SetChannel returns false for any channel that
		/// is not in this map.
		/// </summary>
		private Dictionary<ChannelE, uint> _channelToValveMap = new Dictionary<ChannelE, uint>();

		/// <summary>
		/// Must be set before Check or any switching call, since each call opens the port under
		/// this name anew.
		/// </summary>
		string dlp1Com = "";
		string dlp2Com = "";

		public Ventilschaltung()
		{
			// The values are codes for SetValue, so SF6 and SO2 channels with the same code switch
			// the same relay. For example, SF6_99_PC and SO2_20_PPM_RESERVOIR are both 0x04.
			_channelToValveMap.Add(ChannelE.SF6_100_PC_5_BAR,         0x01);
			_channelToValveMap.Add(ChannelE.SF6_100_PC_14_BAR,        0x02);
			_channelToValveMap.Add(ChannelE.SF6_99_PC,                0x04);
			_channelToValveMap.Add(ChannelE.SF6_95_PC,                0x08);
			_channelToValveMap.Add(ChannelE.SF6_RECYCLE,              0x10);
			_channelToValveMap.Add(ChannelE.SF6_AIR,                  0x20);
			_channelToValveMap.Add(ChannelE.SO2_0_PPM_RESERVOIR,      0x01);
			_channelToValveMap.Add(ChannelE.SO2_10_PPM_RESERVOIR,     0x02);
			_channelToValveMap.Add(ChannelE.SO2_20_PPM_RESERVOIR,     0x04);
			_channelToValveMap.Add(ChannelE.SO2_100_PPM_RESERVOIR,    0x08);
			_channelToValveMap.Add(ChannelE.SO2_500_PPM_RESERVOIR,    0x10);
			_channelToValveMap.Add(ChannelE.SO2_RECYCLE,              0x20);
            _channelToValveMap.Add(ChannelE.SELECTOR,                 0x05);
            _channelToValveMap.Add(ChannelE.PRESSURE_OUTLET,          0x06);
            _channelToValveMap.Add(ChannelE.MAINS,                    0x07);
		}

		public string Dlp1Com
		{
			get { return dlp1Com; }
			set { dlp1Com = value; }
		}

		public string Dlp2Com
		{
			get { return dlp2Com; }
			set { dlp2Com = value; }
		}

		/// <summary>
		/// Probes every distinct port name. A port counts when, after a ' is written, an "R"
		/// arrives within the 100 ms read timeout. The port is then sent "1" to "4" and added to
		/// the list.
		/// </summary>
		public string[] SearchDLP()
		{
			List<string> ret = new List<string>();
			string[] ports = LockableSerialPort.GetPortNamesExtended(Controller.Instance.FeatureSet.CommunicationSettings.SerialPortCommon.PortNamesSimpleCleaning, Controller.Instance.FeatureSet.CommunicationSettings.SerialPortCommon.PortNamesRegexCleaning).Distinct().ToArray();

			SerialPort tmpPort = null;

			foreach (string s in ports)
			{
				try 
				{
					tmpPort = new SerialPort(s);
					tmpPort.WriteTimeout = 100;
					tmpPort.ReadTimeout = 100;
					tmpPort.BaudRate = 9600;
					tmpPort.Parity = Parity.None;
					tmpPort.DataBits = 8;
					tmpPort.StopBits = StopBits.One;
					tmpPort.Handshake = Handshake.None;
					tmpPort.Open();

					tmpPort.Write("'");
					try
					{
						// When no "R" arrives, ReadTo throws a TimeoutException, which skips the
						// Add and leaves the port out.
						tmpPort.ReadTo("R");
					
						tmpPort.Write("1");
						tmpPort.Write("2");
						tmpPort.Write("3");
						tmpPort.Write("4");

						ret.Add(s);
					}
					catch { }

					try
					{
						tmpPort.Close();
					}
					catch { }

					tmpPort = null;
				}
				catch 
				{
					// Reached when construction, setup or Open fails. If the constructor threw,
					// tmpPort is null, and the exception from Close is swallowed.
					try
					{
						tmpPort.Close();
					}
					catch { }
					tmpPort = null;
				}
			}

			return ret.ToArray();
		}

		/// <summary>
		/// Board 0 is checked on Dlp1Com and board 1 on Dlp2Com; any other board returns false.
		/// </summary>
		public bool Check(RelaisBoardE module)
		{
			bool ret = false;

			if (module == RelaisBoardE.RELAIS_BOARD_0)
				ret = CheckDLP1();
			else if (module == RelaisBoardE.RELAIS_BOARD_1)
				ret = CheckDLP2();

			return ret;
		}

        /// <summary>
        /// Returns true when the board answers the ' probe with "R" within 100 ms and the Q and 1
        /// writes succeed. Any exception closes the port and returns false.
        /// </summary>
        private bool CheckDLP1()
        {
            try
            {
                dlp1Port = new SerialPort(this.dlp1Com);
                dlp1Port.WriteTimeout = 100;
                dlp1Port.ReadTimeout = 100;
                dlp1Port.BaudRate = 9600;
                dlp1Port.Parity = Parity.None;
                dlp1Port.DataBits = 8;
                dlp1Port.StopBits = StopBits.One;
                dlp1Port.Handshake = Handshake.None;
                dlp1Port.Open();

                dlp1Port.Write("'");
                try
                {
                    dlp1Port.ReadTo("R");
                }
                catch (System.Exception)
                {
                    // Rethrown so the outer catch closes the port and returns false.
                    throw;
                }
                dlp1Port.Write("Q");
                // Waits 500 ms between the Q and the 1 commands.
                System.Threading.Thread.Sleep(500);
                dlp1Port.Write("1");

                try
                {
                    dlp1Port.Close();
                }
                catch { }
                dlp1Port = null;
                return true;

            }
            catch (System.Exception)
            {
                try
                {
                    dlp1Port.Close();
                }
                catch { }
                dlp1Port = null;

                return false;
            }
        }

        /// <summary>
        /// Same steps as CheckDLP1, on the port named by Dlp2Com.
        /// </summary>
        private bool CheckDLP2()
        {
            try
            {
                dlp2Port = new SerialPort(this.dlp2Com);
                dlp2Port.WriteTimeout = 100;
                dlp2Port.ReadTimeout = 100;
                dlp2Port.BaudRate = 9600;
                dlp2Port.Parity = Parity.None;
                dlp2Port.DataBits = 8;
                dlp2Port.StopBits = StopBits.One;
                dlp2Port.Handshake = Handshake.None;
                dlp2Port.Open();

                dlp2Port.Write("'");
                try
                {
                    dlp2Port.ReadTo("R");
                }
                catch (System.Exception)
                {
                    throw;
                }
                dlp2Port.Write("Q");
                System.Threading.Thread.Sleep(500);
                dlp2Port.Write("1");
                
                try
                {
                    dlp2Port.Close();
                }
                catch { }

                dlp2Port = null;
                return true;
            }
            catch (System.Exception)
            {
                try
                {
                    dlp2Port.Close();
                }
                catch { }
                dlp2Port = null;

                return false;
            }
        }

		/// <summary>
		/// A close state (or an open switch) sends the close-all code 0, an open state the channel's
		/// code. Returns false for a channel without a code or when anything throws. Otherwise
		/// returns SetValue's result.
		/// </summary>
		public bool SetChannel(ChannelE channel, StateE state)
		{
			bool ret = false;

			if (_channelToValveMap.ContainsKey(channel))
			{
				try
				{
					var item = _channelToValveMap.FirstOrDefault(c => c.Key == channel);

					// Example: opening SF6_95_PC gives code 0x08, so board 1 gets "1234" and board
					// 2 gets "1W34".
					ret = SetValue(state == StateE.CLOSE_VALVE ? 0 : item.Value);
				}
				catch (Exception)
				{

				}
			}

			return ret;

		}

		/// <summary>
		/// The SF6 open methods use the fixed codes 0x01 to 0x20 in order, and each switches one
		/// relay through SetValue.
		/// </summary>
		public bool Open100_5bar()
		{
			return OpenC0();
		}

		public bool Open100_14bar()
		{
			return OpenC1();
		}

		public bool Open99bar()
		{
			return OpenC2();
		}

		public bool Open95bar()
		{
			return OpenC3();
		}

		public bool OpenRecycle()
		{
			return OpenC4();
		}

		public bool OpenAir()
		{
			return OpenC5();
		}

		private bool OpenC0()
		{
			uint v = 0x01;
			return SetValue(v);
		}

		private bool OpenC1()
		{
			uint v = 0x02;
			return SetValue(v);
		}

		private bool OpenC2()
		{
			uint v = 0x04;
			return SetValue(v);
		}

		private bool OpenC3()
		{
			uint v = 0x08;
			return SetValue(v);
		}

		private bool OpenC4()
		{
			uint v = 0x10;
			return SetValue(v);
		}

		private bool OpenC5()
		{
			uint v = 0x20;
			return SetValue(v);
		}

		private bool OpenC6()
		{
			uint v = 0x40;
			return SetValue(v);
		}

		private bool OpenC7()
		{
			uint v = 0x80;
			return SetValue(v);
		}

		public bool CloseAll()
		{
			uint v = 0;
			return SetValue(v);
		}

		/// <summary>
		/// Writes the close-all pattern to both boards, exactly as CloseAll() does.
		/// </summary>
		public bool CloseAll(RelaisBoardE relaisBoard)
		{
			uint v = 0;
			return SetValue(v);
		}

		// SO2 Orders:
		public bool Open0ppm()
		{
			uint v = 0x01;
			return SetValue(v);
		}

		public bool Open10ppm()
		{
			uint v = 0x02;
			return SetValue(v);
		}

		public bool Open20ppm()
		{
			uint v = 0x04;
			return SetValue(v);
		}

        public bool Open50ppm()
        {
            // Open50ppm uses 0x02 and Open100ppm uses 0x04, the same codes as Open10ppm and
            // Open20ppm, so each pair switches the same relay.
            uint v = 0x02;
            return SetValue(v);
        }

        public bool Open100ppm()
        {
            uint v = 0x04;
            return SetValue(v);
        }

        public bool Open250ppm()
		{
			uint v = 0x08;
			return SetValue(v);
		}

		public bool Open500ppm()
		{
			uint v = 0x10;
			return SetValue(v);
		}

		public bool OpenRecycleSO2()
		{
			uint v = 0x20;
			return SetValue(v);
		}

		public bool OpenAirSO2()
		{
            uint v = 0x40;
			return SetValue(v);
		}
    
		/// <summary>
		/// Every call writes both boards. The selected code turns one position of one board's
		/// "1234" into a letter, and the other board gets "1234", so after a successful call at
		/// most one position differs across both boards. A code with no case, such as 0x05 to 0x07
		/// from the map, leaves both patterns empty; nothing is then written and the method still
		/// returns true.
		/// </summary>
		private bool SetValue(uint value)
		{
			try
			{
				string dlp1Value = "";
				string dlp2Value = "";

				switch (value)
				{
					case 0x0:	// close all Values
						dlp1Value = "1234";
						dlp2Value = "1234";
						break;

					case 0x01:	// c0
						dlp1Value = "1W34";
						dlp2Value = "1234";
						break;

					case 0x02:	// c1
						dlp1Value = "12E4";
						dlp2Value = "1234";
						break;

					case 0x04:	// c2
						dlp1Value = "123R";
						dlp2Value = "1234";
						break;

					case 0x08:	// c3
						dlp1Value = "1234";
						dlp2Value = "1W34";
						break;

					case 0x10:	// c4
						dlp1Value = "1234";
						dlp2Value = "12E4";
						break;

					case 0x20:	// c5
						dlp1Value = "1234";
						dlp2Value = "123R";
						break;

					// Code 0x40 has no relay and returns false. Code 0x80 sends the close-all
					// pattern to both boards.
					case 0x40:	// c6
						dlp1Value = "1234";
						dlp2Value = "1234";
						return false;

					case 0x80:	// c7
						dlp1Value = "1234";
						dlp2Value = "1234";
						break;
				}

				// The port objects are rebuilt on every call from the current Dlp1Com and Dlp2Com,
				// so a changed port name takes effect on the next call.
				this.dlp1Port = new SerialPort(this.dlp1Com);
				this.dlp1Port.WriteTimeout = 100;
				this.dlp1Port.ReadTimeout = 100;
				this.dlp1Port.BaudRate = 9600;
				this.dlp1Port.Parity = Parity.None;
				this.dlp1Port.DataBits = 8;
				this.dlp1Port.StopBits = StopBits.One;
				this.dlp1Port.Handshake = Handshake.None;

				this.dlp2Port = new SerialPort(this.dlp2Com);
				this.dlp2Port.WriteTimeout = 100;
				this.dlp2Port.ReadTimeout = 100;
				this.dlp2Port.BaudRate = 9600;
				this.dlp2Port.Parity = Parity.None;
				this.dlp2Port.DataBits = 8;
				this.dlp2Port.StopBits = StopBits.One;
				this.dlp2Port.Handshake = Handshake.None;
		
				// Board 1 is opened and written before board 2 is opened. A failure opening board
				// 2 therefore comes after board 1 has already received its pattern.
				dlp1Port.Open();
				dlp1Port.Write(dlp1Value);

				dlp2Port.Open();
				dlp2Port.Write(dlp2Value);
	
				dlp1Port.Close();
				dlp2Port.Close();

				dlp1Port = null;
				dlp2Port = null;

				return true;
			}
			catch (Exception ex)
			{
				// Any failure is printed to the console and reported as false.
				Console.WriteLine(ex.Message);
				return false;
			}
		}
	}
}
