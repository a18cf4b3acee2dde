using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Fluke7011;
using Newtonsoft.Json.Linq;
using Xunit;
using static EldeTra.Tests.InstrumentFamiliesTests;

namespace EldeTra.Tests
{
	/// <summary>
	/// The HTTP API (API.Activate, GeckoAPI's routes, FxAPI and the Controller members behind them),
	/// served on a free loopback port; the instrument is a Fluke 7011 bath connected through
	/// Controller.ConnectNewInstrument, with a stand-in bath on the far end of a socat pty pair.
	/// </summary>
	[Collection("Controller")]
	public class ApiTests : IClassFixture<ApiTests.ConnectedBath>
	{
		#region Stand-ins

		/// <summary>
		/// Stand-in Fluke 7011 bath on a socat pty pair (also for ScriptingTests): "t" answers the
		/// temperature, "s" the set point, "s=x" sets it; "sa" and "u" answer the configuration the
		/// reader checks.
		/// </summary>
		public sealed class FlukeBath : PtyDevice
		{
			public double Temperature { get; set; } = 21.5;
			public double SetPoint { get; set; } = 20.0;

			public FlukeBath() : base("api", 2400)
			{
			}

			protected override void Serve()
			{
				string request = Port.ReadTo("\r");
				string answer = null;
				if (request == "t")
					answer = string.Format(CultureInfo.InvariantCulture, "t: {0:F2} C", Temperature);
				else if (request == "s")
					answer = string.Format(CultureInfo.InvariantCulture, "set: {0:F2} C", SetPoint);
				else if (request.StartsWith("s="))
					SetPoint = double.Parse(request.Substring(2), CultureInfo.InvariantCulture);
				else if (request == "sa")
					answer = "sa: 0";
				else if (request == "u")
					answer = "u: c";
				if (answer != null)
					Port.Write(answer + "\r\n");
			}
		}

		/// <summary>
		/// The bath, connected through the Controller as the program connects an instrument, for
		/// all tests of this class; disconnected at the end.
		/// </summary>
		public sealed class ConnectedBath : IDisposable
		{
			public const string Serial = "F7011-API";

			public FlukeBath Bath { get; } = new FlukeBath();
			public ConcreteCommunication Iosp { get; }
			public MBasicInstrumentReader Reader { get; }

			public ConnectedBath()
			{
				// What the installed program has at its start: the application directory and the English
				// language file the reader's texts are looked up in.
				PrepareApplicationDirectory();
				Iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.Fluke7011), Bath.ProgramEnd, "7011", Serial);
				Controller.Instance.ConnectNewInstrument(Iosp);
				Reader = Controller.Instance.BasicReaders[UniqueKey.Get(InstrumentCommunications.KeyE.Fluke7011, Serial)];
			}

			public void Dispose()
			{
				Controller.Instance.DisconnectInstrument(Iosp);
				Bath.Dispose();
			}
		}

		#endregion

		private readonly ConnectedBath _connected;

		public ApiTests(ConnectedBath connected)
		{
			_connected = connected;
		}

		private static string FreeUrl()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return "http://127.0.0.1:" + port + "/";
		}

		/// <summary>
		/// Activates the API on a free loopback port, runs the test with its URL, and deactivates it.
		/// </summary>
		private static void WithApi(Action<string> test)
		{
			string url = FreeUrl();
			EldeTra.API.API.Activate(url);
			try
			{
				test(url);
			}
			finally
			{
				EldeTra.API.API.Deactivate();
			}
		}

		private static HttpStatusCode Get(string url, out JToken body)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Timeout = 5000;
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				response = (HttpWebResponse)e.Response;
			}
			using (response)
			using (var reader = new StreamReader(response.GetResponseStream()))
			{
				string text = reader.ReadToEnd();
				body = text.Length == 0 ? null : JToken.Parse(text);
				return response.StatusCode;
			}
		}

		private string BathPath
		{
			get { return "instrument/Fluke7011/" + ConnectedBath.Serial + "/channel/"; }
		}

		[Fact]
		public void ApplicationInfo_NamesTheProgram()
		{
			WithApi(url =>
			{
				Assert.Equal(HttpStatusCode.OK, Get(url + "application/info", out JToken body));
				Assert.Equal("EldeTra", (string)body["Name"]);
			});
		}

		[Fact]
		public void ConnectedInstruments_ListTheConnectedBath()
		{
			WithApi(url =>
			{
				Assert.Equal(HttpStatusCode.OK, Get(url + "instrument/all/connected", out JToken body));
				Assert.Contains(body["Instruments"], i => (string)i["ModelKey"] == "Fluke7011" && (string)i["SN"] == ConnectedBath.Serial);
			});
		}

		[Fact]
		public void ChannelRoutes_GiveTheValuesTheReaderRead()
		{
			Assert.True(Until(_connected.Reader, () => _connected.Reader.Data.GetValueInUnitUser(Fluke7011Key.ActualTemperature.ToString()) == 21.5));
			WithApi(url =>
			{
				Assert.Equal(HttpStatusCode.OK, Get(url + BathPath + "ActualTemperature", out JToken channel));
				Assert.Equal(21.5, (double)channel["Value"]);
				Assert.Equal("ActualTemperature", (string)channel["Key"]);

				Assert.Equal(HttpStatusCode.OK, Get(url + BathPath + "all", out JToken instrument));
				Assert.Contains(instrument["Data"], c => (string)c["Key"] == "ActualTemperature" && (double)c["Value"] == 21.5);

				Assert.Equal(HttpStatusCode.OK, Get(url + "instrument/all/channel/all", out JToken all));
				JToken bath = all["Data"].Single(i => (string)i["SN"] == ConnectedBath.Serial);
				Assert.Contains(bath["Data"], c => (string)c["Key"] == "ActualTemperature" && (double)c["Value"] == 21.5);
			});
		}

		[Fact]
		public void SetRoute_SendsTheSetPointToTheBathThroughTheReader()
		{
			WithApi(url =>
			{
				Assert.Equal(HttpStatusCode.OK, Get(url + BathPath + "SetPtTemperature/set/35.5", out JToken result));
				Assert.Equal("Success", (string)result["State"]);
				Assert.True(Until(_connected.Reader, () => _connected.Bath.SetPoint == 35.5));
				Assert.True(Until(_connected.Reader, () => _connected.Reader.Data.GetValueInUnitUser(Fluke7011Key.SetPtTemperature.ToString()) == 35.5));
			});
		}

		[Fact]
		public void UnknownInstrumentChannelOrSetPoint_AreAnswered()
		{
			WithApi(url =>
			{
				Assert.Equal(HttpStatusCode.OK, Get(url + "instrument/Fluke7011/NO-SUCH/channel/all", out JToken none));
				Assert.Equal(JTokenType.Null, none["Data"].Type);
				Assert.Equal(HttpStatusCode.NoContent, Get(url + BathPath + "NoSuchChannel", out JToken _));

				Assert.Equal(HttpStatusCode.OK, Get(url + "instrument/NoSuchModel/1/channel/SetPtTemperature/set/1", out JToken notConnected));
				Assert.Equal("Error", (string)notConnected["State"]);
				Assert.Contains("not connected", (string)notConnected["Message"]);

				Assert.Equal(HttpStatusCode.OK, Get(url + BathPath + "ActualTemperature/set/1", out JToken noSetPoint));
				Assert.Equal("Error", (string)noSetPoint["State"]);
				Assert.Contains("Unknown set point", (string)noSetPoint["Message"]);
			});
		}

		[Fact]
		public void UrlInUse_IsCaughtAndLeavesTheOtherListener()
		{
			string url = FreeUrl();
			using (var other = new HttpListener())
			{
				other.Prefixes.Add(url);
				other.Start();
				EldeTra.API.API.Activate(url);
				EldeTra.API.API.Deactivate();

				Assert.True(other.IsListening);
			}
		}
	}
}
