/*
 * Checks the BriraBex client calls against a real HTTP exchange. Each test starts a
 * FakeBriraBexServer on a free loopback port, calls the client with the server's Url, then
 * inspects the server's Records and its Requests log. The server takes one request at a time on
 * its own background thread and answers it under the Records lock. Records start empty for each
 * server, so tests that need existing rows add them before the first call. Disposing the server
 * closes the listener, and that ends the serving thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BriraBex;
using BriraBex.Command;
using BriraBex.Custom;
using Newtonsoft.Json.Linq;
using RestSharp;
using Xunit;

namespace EldeTra.Tests
{
	/// <summary>
	/// The BriraBex calls the script instructions make (DBIsAvailable, DBCreateEquipment,
	/// DBUpdateEquipment, DBCreateEquipmentChannels, DBCreateEquipmentChannelCoeffs, DBCreate, REST),
	/// each against a loopback REST server that keeps its own records.
	/// </summary>
	public class BriraBexTests
	{
		[Fact]
		public void IsAvailable_AsksTheServerAndFailsWithoutOne()
		{
			var errors = new List<string>();
			using (var server = new FakeBriraBexServer())
			{
				// With no records, the lookup for EquipmentID -1 matches nothing. The server still
				// answers 200 with an empty data array, and that reply is what makes IsAvailable
				// true.
				Assert.True(Connection.IsAvailable(server.Url, ref errors));
				Assert.Equal("GET api/equipment?&exact[EquipmentID]=-1", server.Requests.Single());
			}
			Assert.Empty(errors);

			// FreePort returns a port that nothing listens on once its probe stops, so the
			// connection is refused and IsAvailable has to report false and add an error.
			Assert.False(Connection.IsAvailable("http://127.0.0.1:" + FakeBriraBexServer.FreePort() + "/", ref errors));
			Assert.NotEmpty(errors);
		}

		[Fact]
		public void CreateEquipment_PostsTheRecordAndReturnsTheServersId()
		{
			using (var server = new FakeBriraBexServer())
			{
				var errors = new List<string>();
				// The server gives the record the next value of its shared id counter, 1 on a
				// fresh server, and answers only that id, which Create must hand back.
				int id = Equipment.Create(server.Url, new POSTEquipmentDataReq("SN-1", 4711), ref errors);

				JObject record = server.Records["equipment"].Single();
				Assert.Equal((int)record["EquipmentID"], id);
				Assert.Equal("SN-1", (string)record["ManufacturerSN"]);
				Assert.Equal(4711, (int)record["EquipmentMBWNR"]);
				Assert.Empty(errors);
			}
		}

		[Fact]
		public void CreateEquipment_ErrorReplyGivesMinusOneAndTheServersMessage()
		{
			using (var server = new FakeBriraBexServer())
			{
				var errors = new List<string>();
				// A null serial fails the server's required-field check and gets status 400 with
				// detail ManufacturerSN and message required. The client must turn this into -1
				// and an error text that holds both.
				int id = Equipment.Create(server.Url, new POSTEquipmentDataReq(null, 1), ref errors);

				Assert.Equal(-1, id);
				Assert.Contains(errors, e => e.Contains("Detail: ManufacturerSN/ ErrorMessage: required"));
				// The rejected POST must leave no record behind.
				Assert.Empty(server.Records["equipment"]);
			}
		}

		[Fact]
		public void UpdateEquipment_PutsTheFieldsToTheRecordAndReportsAnUnknownId()
		{
			using (var server = new FakeBriraBexServer())
			{
				// Records added directly use neither the id counter nor the request log, so the
				// PUT is the only logged request.
				server.Records["equipment"].Add(new JObject { ["EquipmentID"] = 5, ["ManufacturerSN"] = "SN-5" });
				var errors = new List<string>();

				// The PUT body is merged into the stored record, so a field that is not sent, here
				// ManufacturerSN, keeps its value.
				PUTEquipment.DataResponse response = Equipment.Update(server.Url, 5, new PUTEquipmentDataReq { LaborNr = "L7", EquipmentModelID = 3 }, ref errors);
				Assert.NotNull(response);
				Assert.Null(response.Errors);
				JObject record = server.Records["equipment"].Single();
				Assert.Equal("L7", (string)record["LaborNr"]);
				Assert.Equal(3, (int)record["EquipmentModelID"]);
				Assert.Equal("SN-5", (string)record["ManufacturerSN"]);
				Assert.Equal("PUT api/equipment/5", server.Requests.Single());

				// DBUpdateEquipment counts a reply with Errors as a failure.
				PUTEquipment.DataResponse missing = Equipment.Update(server.Url, 99, new PUTEquipmentDataReq { LaborNr = "L8" }, ref errors);
				// No record has id 99, so the server answers 404 with detail "EquipmentID 99"; the
				// client returns a response with Errors set and also adds that detail to errors.
				Assert.NotNull(missing.Errors);
				Assert.Contains(errors, e => e.Contains("EquipmentID 99"));
			}
		}

		[Fact]
		public void UpdateEquipmentChannel_PutsTheFieldsToTheChannelRecord()
		{
			using (var server = new FakeBriraBexServer())
			{
				server.Records["equipment"].Add(new JObject { ["EquipmentID"] = 5, ["ManufacturerSN"] = "SN-5" });
				// The channel and the equipment both have id 5, so only the path decides which
				// record the PUT changes.
				server.Records["equipmentchannels"].Add(new JObject { ["EquipmentChannelID"] = 5, ["EquipmentChannelName"] = "Ohms (low)", ["EquipmentID"] = 66 });
				var errors = new List<string>();

				PUTEquipmentChannels.DataResponse response = EquipmentChannels.Update(server.Url, 5, new PUTEquipmentChannelsDataReq { EquipmentChannelName = "Ohms (high)" }, ref errors);
				Assert.NotNull(response);
				Assert.Null(response.Errors);
				Assert.Equal("PUT api/equipmentchannels/5", server.Requests.Single());
				Assert.Equal("Ohms (high)", (string)server.Records["equipmentchannels"].Single()["EquipmentChannelName"]);
				// The equipment record with the same id must be left exactly as it was added.
				Assert.Equal(new JObject { ["EquipmentID"] = 5, ["ManufacturerSN"] = "SN-5" }.ToString(), server.Records["equipment"].Single().ToString());
				Assert.Empty(errors);
			}
		}

		[Fact]
		public void CreateOrUpdateEquipment_PutsAKnownSerial()
		{
			using (var server = new FakeBriraBexServer())
			{
				server.Records["equipment"].Add(new JObject { ["EquipmentID"] = 5, ["ManufacturerSN"] = "SN-9" });
				var errors = new List<string>();

				// CreateOrUpdate first looks the serial up with a GET. The match with id 5 turns
				// the write into a PUT to api/equipment/5 instead of a POST, and 5 is returned.
				int updated = Equipment.CreateOrUpdate(server.Url, new POSTorPUTEquipmentDataReq { ManufacturerSN = "SN-9", LaborNr = "L9" }, ref errors);
				Assert.Equal(5, updated);
				Assert.Equal("L9", (string)server.Records["equipment"].Single()["LaborNr"]);
				Assert.Equal(new[] { "GET", "PUT" }, server.Requests.Select(r => r.Split(' ')[0]));
				Assert.Equal("PUT api/equipment/5", server.Requests.Last());
				Assert.Empty(errors);
			}
		}

		[Fact]
		public void DBCreate_StoresTheModuleFilesEquipmentWithSerialAndMbwnr()
		{
			using (var server = new FakeBriraBexServer())
			{
				// GetTempFileName creates the file, and the finally block deletes it even when an
				// assertion fails.
				string file = Path.GetTempFileName();
				try
				{
					// A module file as the templates are written: one field a line.
					File.WriteAllLines(file, new[] { "{", "\"Key\": \"TempProbeModule\",", "\"Employee\": \"T\",", "\"TempProbeModules\": [{ \"MBWNR\": 4711, \"SN\": \"21-0042\", \"ManufacturerSN\": \"M-42\" }]", "}" });
					var errors = new List<string>();
					// What the script's DBCreate instruction runs.
					Assert.True(EldeTra.MVVM.MiniTerm.DBDataBase.FromFile(file, ref errors).Exectue(server.Url, ref errors));

					// The module's ManufacturerSN, MBWNR and SN must all end up in one equipment
					// record.
					JObject record = server.Records["equipment"].Single();
					Assert.Equal("M-42", (string)record["ManufacturerSN"]);
					Assert.Equal(4711, (int)record["EquipmentMBWNR"]);
					Assert.Equal("21-0042", (string)record["SN"]);
					Assert.Empty(errors);
				}
				finally
				{
					File.Delete(file);
				}
			}
		}

		[Fact]
		public void CreateEquipmentChannelCoeffs_PostsTimestampAndTheCoefficientsGiven()
		{
			using (var server = new FakeBriraBexServer())
			{
				var errors = new List<string>();
				var timestamp = new DateTime(2024, 3, 1, 12, 30, 0);
				int id = EquipmentChannelCoeffs.Create(server.Url, new POSTEquipmentChannelCoeffsDataReq("Fit", 8, timestamp, 1.5, -0.25, null, null, null, 6e-7), ref errors);

				JObject record = server.Records["equipmentchannelcoeffs"].Single();
				Assert.Equal((int)record["EquipmentChannelCoefID"], id);
				Assert.Equal(8, (int)record["EquipmentChannelID"]);
				// JObject.Parse reads a date text in the body as a DateTime, so the stored value
				// can be compared with the one sent.
				Assert.Equal(timestamp, (DateTime)record["Timestamp"]);
				// A coefficient sent as null and one left out of the body both read back as null
				// through the double? cast, so the list checks all six slots in order.
				Assert.Equal(new double?[] { 1.5, -0.25, null, null, null, 6e-7 },
					Enumerable.Range(1, 6).Select(i => (double?)record["Coef" + i]));
			}
		}

		[Fact]
		public void RestInstruction_SendsTheBodyAsGivenAndHandsBackTheErrorStatus()
		{
			using (var server = new FakeBriraBexServer())
			{
				var errors = new List<string>();
				// RESTBase sends the JSON string as the body as it stands, and the server's 201
				// reply to the POST comes back in the response.
				IRestResponse created = new RESTBase(Method.POST, server.Url, "api/equipment", "", DataFormat.Json, "{\"ManufacturerSN\":\"SN-R\"}").SendRequest(ref errors);

				Assert.Equal(HttpStatusCode.Created, created.StatusCode);
				Assert.Equal("SN-R", (string)server.Records["equipment"].Single()["ManufacturerSN"]);

				// api/unknown is not in Resources, so Answer replies 404 with "unknown resource";
				// SendRequest still returns that response for the caller to inspect.
				IRestResponse unknown = new RESTBase(Method.GET, server.Url, "api/unknown", "", DataFormat.None, "").SendRequest(ref errors);
				Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
				Assert.Contains("unknown resource", unknown.Content);
			}
		}

		/// <summary>
		/// Loopback stand-in for the BriraBex REST server: keeps equipment, channels and coefficients
		/// as JSON records, filters GETs by their exact[...]/filter[...] arguments, gives POSTed records
		/// an id, merges PUTs into the record with that id, and answers errors as {"errors":[...]}.
		/// </summary>
		internal sealed class FakeBriraBexServer : IDisposable
		{
			// resource name -> id field, field a POST must carry
			private static readonly Dictionary<string, string[]> Resources = new Dictionary<string, string[]>
			{
				["equipment"] = new[] { "EquipmentID", "ManufacturerSN" },
				["equipmentchannels"] = new[] { "EquipmentChannelID", "EquipmentChannelName" },
				["equipmentchannelcoeffs"] = new[] { "EquipmentChannelCoefID", "EquipmentChannelCoefName" },
			};

			/// <summary>
			/// The listener only accepts requests under Url, which the constructor adds as its
			/// prefix.
			/// </summary>
			private readonly HttpListener _listener = new HttpListener();
			private readonly Thread _thread;
			/// <summary>
			/// One counter serves all resources, so ids are unique across equipment, channels and
			/// coefficients: a POST to each in turn gets 1, 2 and 3.
			/// </summary>
			private int _nextId = 1;

			/// <summary>
			/// Holds one list per key of Resources; Serve locks this dictionary while Answer reads
			/// or changes it.
			/// </summary>
			public Dictionary<string, List<JObject>> Records { get; } = Resources.Keys.ToDictionary(k => k, k => new List<JObject>());

			/// <summary>
			/// "METHOD path?arguments" of each request, arguments unescaped.
			/// </summary>
			public List<string> Requests { get; } = new List<string>();

			public string Url { get; }

			public FakeBriraBexServer()
			{
				// The prefix has to be added before Start, and the thread starts only after the
				// listener is running.
				Url = "http://127.0.0.1:" + FreePort() + "/";
				_listener.Prefixes.Add(Url);
				_listener.Start();
				_thread = new Thread(Serve) { IsBackground = true };
				_thread.Start();
			}

			public static int FreePort()
			{
				// Binding to port 0 lets the system choose an unused port. The port is read back
				// and the probe released so that the listener, or a test, can bind it.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				return port;
			}

			private void Serve()
			{
				while (true)
				{
					HttpListenerContext context;
					try
					{
						// Closing the listener in Dispose makes GetContext throw, and that is the
						// only way out of this loop.
						context = _listener.GetContext();
					}
					catch (Exception)
					{
						return;
					}
					int status;
					JObject answer;
					lock (Records)
					{
						// Under the lock, a record change and its entry in Requests are made
						// together.
						answer = Answer(context.Request, out status);
					}
					byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
					context.Response.StatusCode = status;
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					// Closing the response sends it, and the client's call returns only after
					// that.
					context.Response.Close();
				}
			}

			private JObject Answer(HttpListenerRequest request, out int status)
			{
				// The body is read for every method; for GET it is empty.
				string body = new StreamReader(request.InputStream).ReadToEnd();
				string path = request.Url.AbsolutePath.Trim('/');
				// The query is unescaped, so both the log and Matches see brackets and values in
				// plain form.
				string query = Uri.UnescapeDataString(request.Url.Query);
				Requests.Add(request.HttpMethod + " " + path + query);

				string[] parts = path.Split('/');
				// A path needs at least api/<resource> with a known resource; any other path gets
				// 404 with the path as detail.
				if (parts.Length < 2 || parts[0] != "api" || !Resources.TryGetValue(parts[1], out string[] fields))
				{
					return Error(404, path, "unknown resource", out status);
				}
				string idField = fields[0];
				List<JObject> records = Records[parts[1]];

				if (request.HttpMethod == "GET")
				{
					status = 200;
					// Copies of the records are returned because the answer is serialised after
					// the lock is released, when a later request could already be changing the
					// stored records.
					return new JObject { ["data"] = new JArray(records.Where(r => Matches(r, query)).Select(r => new JObject(r))) };
				}
				if (request.HttpMethod == "POST")
				{
					JObject item = JObject.Parse(body);
					// A missing field, a JSON null or an empty string all fail this check, and
					// then no id is used up.
					if (string.IsNullOrEmpty((string)item[fields[1]]))
					{
						return Error(400, fields[1], "required", out status);
					}
					item[idField] = _nextId++;
					records.Add(item);
					status = 201;
					// Only the new id goes back, as the single item of data.
					return new JObject { ["data"] = new JArray(new JObject { [idField] = item[idField] }) };
				}
				// A PUT needs the id as the third path segment; a PUT to api/equipment alone falls
				// through to 405.
				if (request.HttpMethod == "PUT" && parts.Length == 3)
				{
					// Ids are compared as text: the stored integer 5 cast to string gives "5",
					// which equals the path segment.
					JObject item = records.FirstOrDefault(r => (string)r[idField] == parts[2]);
					if (item == null)
					{
						return Error(404, idField + " " + parts[2], "not found", out status);
					}
					// Merge adds or replaces the fields that were sent and keeps all the others.
					item.Merge(JObject.Parse(body));
					status = 200;
					return new JObject();
				}
				return Error(405, request.HttpMethod, "not allowed", out status);
			}

			private static bool Matches(JObject record, string query)
			{
				// Every exact[...] or filter[...] argument must hold. exact needs the field's text
				// to equal the value, and filter needs the field to contain it. A missing field
				// fails both, so exact[EquipmentID]=-1 fails on every record, and a query without
				// such arguments matches all records.
				foreach (Match m in Regex.Matches(query, @"(exact|filter)\[(\w+)\]=([^&]*)"))
				{
					string value = (string)record[m.Groups[2].Value];
					bool ok = m.Groups[1].Value == "exact" ? value == m.Groups[3].Value : value != null && value.Contains(m.Groups[3].Value);
					if (!ok)
					{
						return false;
					}
				}
				return true;
			}

			private static JObject Error(int code, string detail, string message, out int status)
			{
				status = code;
				return new JObject { ["errors"] = new JArray(new JObject { ["detail"] = detail, ["errormessage"] = message }) };
			}

			public void Dispose()
			{
				_listener.Close();
			}
		}
	}
}
