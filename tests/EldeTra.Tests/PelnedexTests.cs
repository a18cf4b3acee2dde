/*
 * Drives the pelnedex Communication agent against a loopback WebSocketSharp server that records
 * every JSON message it receives and plays the server side of the protocol. Each test opens the
 * agent through OpenAgent, which waits for the server's session notification and INIT action and
 * then calls processPendingActions until the agent shows both. After pushing further messages, the
 * tests keep polling processPendingActions until the agent's fields change. Assertions read the
 * server's recorded copy once the agent is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using pelnedex;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace EldeTra.Tests
{
	/// <summary>
	/// The pelnedex agent (Communication) against a loopback websocket server that checks its
	/// credentials, starts a capture session and acknowledges what it is sent.
	/// </summary>
	public class PelnedexTests
	{
		[Fact]
		public async Task Agent_AuthenticatesAndSendsReadingsInColumnOrderOnceTheServerSaysInit()
		{
			using (var server = new FakeAgentServer())
			{
				Communication agent = OpenAgent(server);
				// Columns are given out of list order, so the readings sent below are laid out by
				// Column, not by list order.
				agent.SetChannelConfiguration(new List<ChannelConfiguration>
				{
					new ChannelConfiguration { Column = 1, Name = "RH" },
					new ChannelConfiguration { Column = 0, Name = "T" },
					new ChannelConfiguration { Column = 2, Name = "P" },
				});

				// The reading date is passed through unchanged as readingDate.
				await agent.SendData(20240301123000, new List<ValueChannel>
				{
					new ValueChannel { Name = "RH", Value = 45.5 },
					new ValueChannel { Name = "T", Value = 21.25 },
				});
				agent.Close();

				JObject[] received = server.ReceivedCopy();
				Assert.Equal("agentAuthenticatePetition", (string)received[0]["_type"]);
				JObject data = received.Single(m => (string)m["_type"] == "captureSessionDataPetition");
				Assert.Equal(42, (long)data["sessionId"]);
				// The session began at message number 100, so the first data petition carries 101.
				Assert.Equal(101, (long)data["sessionMessageNum"]);
				Assert.Equal(20240301123000, (long)data["readingDate"]);
				// Column 0 is T (21.25) and column 1 is RH (45.5). P at column 2 got no value, so
				// its slot is NaN.
				Assert.Equal(new[] { 21.25, 45.5, double.NaN }, data["readings"].Select(r => (double)r));
				// The interval comes from the session's capturePeriod of 10.
				Assert.Equal(10, agent.intervalInSeconds);
			}
		}

		[Fact]
		public async Task Agent_KeepsSendingAfterANewSessionRenumbersOntoAnUnacknowledgedPetition()
		{
			using (var server = new FakeAgentServer())
			{
				Communication agent = OpenAgent(server);
				agent.SetChannelConfiguration(new List<ChannelConfiguration> { new ChannelConfiguration { Column = 0, Name = "T" } });
				// While RefuseData is set, the server answers the data petition with
				// errorResponse, so petition 101 stays unacknowledged.
				server.RefuseData = true;
				await agent.SendData(20240301123000, new List<ValueChannel> { new ValueChannel { Name = "T", Value = 21.0 } });
				server.RefuseData = false;

				// Petition 101 is still unacknowledged when a new session starts again at 100.
				server.Session.Push(new JObject { ["_type"] = "captureSessionNotification", ["messageId"] = 3, ["sessionId"] = 43, ["capturePeriod"] = 20, ["sessionMessageNum"] = 100 });
				// A capturePeriod of 20 shows the agent has taken up the new session. Only then is
				// the next reading sent.
				Assert.True(SpinWait.SpinUntil(() =>
				{
					Thread.Sleep(50);
					agent.processPendingActions();
					return agent.intervalInSeconds == 20;
				}, 10000));
				await agent.SendData(20240301123020, new List<ValueChannel> { new ValueChannel { Name = "T", Value = 22.0 } });
				agent.Close();

				JObject data = server.ReceivedCopy().Where(m => (string)m["_type"] == "captureSessionDataPetition").Last();
				Assert.Equal(43, (long)data["sessionId"]);
				// Under session 43, which restarts at 100, the next petition is numbered 101
				// again.
				Assert.Equal(101, (long)data["sessionMessageNum"]);
				Assert.Equal(new[] { 22.0 }, data["readings"].Select(r => (double)r));
			}
		}

		[Fact]
		public void Agent_EchoesTheServersKeepAlive()
		{
			using (var server = new FakeAgentServer())
			{
				Communication agent = OpenAgent(server);
				server.Session.Push(new JObject { ["_type"] = "captureIsAlive", ["messageId"] = 9 });
				Assert.True(SpinWait.SpinUntil(() =>
				{
					agent.processPendingActions();
					Thread.Sleep(50);
					// Succeeds once the server has recorded a captureIsAlive carrying the same
					// messageId 9.
					return server.ReceivedCopy().Any(m => (string)m["_type"] == "captureIsAlive" && (long)m["messageId"] == 9);
				}, 10000));
				agent.Close();

				Assert.True(agent.sendEnable);
			}
		}

		[Fact]
		public void Open_WithoutAServerReportsClosed()
		{
			// FreePort's listener has already been stopped, so nothing is listening on that port.
			var agent = new Communication(FakeAgentServer.AgentId, FakeAgentServer.Password, FakeAgentServer.OrganizationId, "ws://127.0.0.1:" + FakeAgentServer.FreePort() + "/agent");
			Assert.Equal((int)webSocketState.Closed, agent.Open());
		}

		[Fact]
		public void Open_WithAWrongPasswordReportsError()
		{
			using (var server = new FakeAgentServer())
			{
				// The server checks the password and answers with errorResponse, which Open
				// reports as Error.
				var agent = new Communication(FakeAgentServer.AgentId, "wrong", FakeAgentServer.OrganizationId, server.Url);
				Assert.Equal((int)webSocketState.Error, agent.Open());
				agent.Close();
			}
		}

		/// <summary>
		/// Opens the agent as the program does and waits until the server's session notifications
		/// have reached it.
		/// </summary>
		private static Communication OpenAgent(FakeAgentServer server)
		{
			var agent = new Communication(FakeAgentServer.AgentId, FakeAgentServer.Password, FakeAgentServer.OrganizationId, server.Url);
			Assert.Equal((int)webSocketState.Opened, agent.Open());
			// Notified is set only after the server has pushed the session notification and INIT.
			Assert.True(server.Notified.Wait(5000));
			Assert.True(SpinWait.SpinUntil(() =>
			{
				Thread.Sleep(50);
				agent.processPendingActions();
				// sendEnable and the 10-second interval both come from those two messages.
				return agent.sendEnable && agent.intervalInSeconds == 10;
			}, 10000));
			return agent;
		}

		/// <summary>
		/// Loopback stand-in for the pelnedex server: answers an authentication with okResponse (or
		/// errorResponse for wrong credentials), then a capture session (id 42, 10 s, message number
		/// 100) and the INIT action; every other message gets an okResponse with its messageId
		/// (data petitions an errorResponse while RefuseData is set).
		/// </summary>
		private sealed class FakeAgentServer : IDisposable
		{
			public const long AgentId = 7;
			public const long OrganizationId = 3;
			public const string Password = "secret";

			private readonly WebSocketServer _server;
			private readonly List<JObject> _received = new List<JObject>();

			public string Url { get; }

			public ManualResetEventSlim Notified { get; } = new ManualResetEventSlim();

			public AgentSession Session { get; private set; }

			public volatile bool RefuseData;

			public FakeAgentServer()
			{
				int port = FreePort();
				_server = new WebSocketServer(IPAddress.Loopback, port);
				// The factory runs once per connection, so Session always holds the latest
				// connection, and Push in the tests goes to that connection.
				_server.AddWebSocketService("/agent", () => Session = new AgentSession(this));
				_server.Start();
				Url = "ws://127.0.0.1:" + port + "/agent";
			}

			public static int FreePort()
			{
				// Binding to port 0 lets the system pick a free port; reading it and stopping the
				// listener frees it for the caller.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				return port;
			}

			public JObject[] ReceivedCopy()
			{
				lock (_received)
				{
					return _received.ToArray();
				}
			}

			public void Dispose()
			{
				_server.Stop();
			}

			public sealed class AgentSession : WebSocketBehavior
			{
				private readonly FakeAgentServer _owner;

				public AgentSession(FakeAgentServer owner)
				{
					_owner = owner;
				}

				public void Push(JObject message)
				{
					Send(message.ToString(Formatting.None));
				}

				protected override void OnMessage(MessageEventArgs e)
				{
					JObject message = JObject.Parse(e.Data);
					// The message is recorded before any reply is pushed, so it is in ReceivedCopy
					// before the agent can see the answer.
					lock (_owner._received)
					{
						_owner._received.Add(message);
					}
					long messageId = (long)message["messageId"];
					if ((string)message["_type"] != "agentAuthenticatePetition")
					{
						// Only data petitions are refused; keep-alives and other messages still
						// get okResponse with their own messageId.
						bool refused = _owner.RefuseData && (string)message["_type"] == "captureSessionDataPetition";
						Push(refused ? Reply("errorResponse", messageId, "Not stored") : Reply("okResponse", messageId, "OK"));
						return;
					}
					// All three of agentId, organizationId and password must match.
					if ((long)message["agentId"] != AgentId || (long)message["organizationId"] != OrganizationId || (string)message["password"] != Password)
					{
						Push(Reply("errorResponse", messageId, "Authentication failed"));
						return;
					}
					Push(Reply("okResponse", messageId, "OK"));
					Push(new JObject { ["_type"] = "captureSessionNotification", ["messageId"] = 1, ["sessionId"] = 42, ["capturePeriod"] = 10, ["sessionMessageNum"] = 100 });
					Push(new JObject { ["_type"] = "captureNotification", ["messageId"] = 2, ["actionId"] = "INIT" });
					// Set last, after all three pushes, so a thread waiting on Notified finds
					// every notification already sent.
					_owner.Notified.Set();
				}

				private static JObject Reply(string type, long messageId, string text)
				{
					return new JObject { ["_type"] = type, ["messageId"] = messageId, ["message"] = text };
				}
			}
		}
	}
}
