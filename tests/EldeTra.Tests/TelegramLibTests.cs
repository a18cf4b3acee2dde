/*
 * Tests the telegram layer against an in-process fake instrument. Each request is turned into one
 * JSON line and parsed back before the fake answers, and so is each reply, so every exchange also
 * tests the round trip of its data classes. FakeInstrument answers parameter reads from Params and
 * description requests from PackageOrder. The tests check the JSON text, the order of the
 * collected descriptions and the progress callbacks, and how an error reply shows up in the
 * progress messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TelegramLib;
using Xunit;

namespace EldeTra.Tests
{
	public class TelegramLibTests
	{
		/// <summary>
		/// Stand-in for an instrument at the far end of the telegram transport: every request goes
		/// over the wire as one JSON line, and the answers are computed from what arrived.
		/// </summary>
		private class FakeInstrument : ITelegramCommunication
		{
			/// <summary>
			/// Values served for parameter reads; if any requested id is missing here, the whole
			/// answer becomes an error reply.
			/// </summary>
			public Dictionary<string, string> Params = new Dictionary<string, string>() { { "sn", "4711" }, { "boards", "A;B" } };

			/// <summary>
			/// Packages sent for a description request, by number; a number may repeat.
			/// </summary>
			public int[] PackageOrder = { 0, 1, 2 };

			private static Telegram Wire(Telegram telegram)
			{
				string line = Telegram.ToJson(telegram, Formatting.None) + "\r\n";
				return JsonConvert.DeserializeObject<Telegram>(line);
			}

			/// <summary>
			/// Builds the response with the request's key and Reference and with source and
			/// destination swapped, then passes it through the JSON line as well.
			/// </summary>
			private static Telegram Reply(Telegram request, DataBase data)
			{
				MessageV1 message = new MessageV1(MessageV1.MsgTypeE.Response, request.Payload.Key, data) { Reference = request.Payload.Reference };
				return Wire(new Telegram() { Control = new ControlV0_1() { Source = request.Control.Destination, Destination = request.Control.Source }, Payload = message });
			}

			public Telegram SendRequest(Telegram request, CallbackProgress eventCallback = null, int timeoutInMs = -1)
			{
				Telegram received = Wire(request);
				// The cast holds only for parameter-read requests; any other data class throws
				// InvalidCastException here.
				DataGetParamsReqV1 req = (DataGetParamsReqV1)received.Payload.Data;
				// One unknown id is enough: the reply then carries one error per unknown id and no
				// values, so {"sn","bogus"} gives just "Unknown parameter bogus".
				List<string> unknown = req.ParamIds.Where(p => !Params.ContainsKey(p)).ToList();
				if (unknown.Count > 0)
				{
					return Reply(received, new DataCmnErrorV1() { Errors = unknown.Select(p => "Unknown parameter " + p).ToList() });
				}
				// Results are listed in request order and matched by position to ParamIds.
				DataGetParamsResV1 res = new DataGetParamsResV1() { ParamIds = req.ParamIds, Result = new DataGetParamsResV1.DataGetParamsResResult() { Result = req.ParamIds.Select(p => Params[p]).ToList() } };
				return Reply(received, res);
			}

			public bool SendRequestLooping(Telegram request, CallbackLooping loopingCallback = null, int timeoutInMs = -1, Func<bool> IsCancelled = null)
			{
				Telegram received = Wire(request);
				DataGetParamDescriptionReqV1 req = (DataGetParamDescriptionReqV1)received.Payload.Data;
				foreach (int nr in PackageOrder)
				{
					DataGetParamDescriptionResV1 res = new DataGetParamDescriptionResV1() { PackageNr = nr, PackagesTotal = 3, PackageSize = 2, Label = req.FullCode };
					// Package nr carries parameters nr*2 and nr*2+1, so packages 0, 1 and 2 give
					// FullCode.0 to FullCode.5; Value is the persistency name followed by the
					// index, such as "Persistent5".
					res.Parameters = Enumerable.Range(nr * 2, 2).Select(i => new ParamDescription() { FullCode = req.FullCode + "." + i, Value = req.Persistency + i.ToString() }).ToList();
					Telegram reply = Reply(received, res);
					// Each package goes to the library's callback as soon as it is built, in
					// PackageOrder, repeats included.
					loopingCallback(res.PackageNr, res.PackagesTotal, res.PackageSize, timeoutInMs, res.Label, reply);
				}
				return true;
			}

			public List<Telegram> SendRequestMultipleResponses(Telegram request, int waitInMs, Action<Telegram> eventCallback = null)
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Each row is a request data object and a fragment its JSON line must contain. In the
		/// first row the value keeps everything after the first '=' ("Inlet=1"), and "bad", which
		/// has no '=', is dropped. The second row fixes the date as yyyy/MM/dd and the time as
		/// HH:mm:ss.
		/// </summary>
		public static IEnumerable<object[]> Families()
		{
			yield return new object[] { new DataSetParamsReqV1(DataSetParamsReqV1.StringToParams("ch1.label=Inlet=1,bad,ch2.on=1")), "\"params\":[{\"code\":\"ch1.label\",\"value\":\"Inlet=1\"},{\"code\":\"ch2.on\",\"value\":\"1\"}]" };
			yield return new object[] { new DataSetDateTimeReqV1(new DateTime(2020, 1, 31, 13, 5, 9)), "\"date\":\"2020/01/31\",\"time\":\"13:05:09\"" };
		}

		[Theory]
		[MemberData(nameof(Families))]
		public void Telegram_IsOneJsonLine_AndReadsBackIntoItsDataClass(DataBase data, string expected)
		{
			Telegram telegram = new Telegram() { Control = new ControlV0_1() { Source = "pc", Destination = "G1_123" }, Payload = new MessageV1(MessageV1.MsgTypeE.Request, MessageV1.KeyE.SetParams, data) };

			string line = Telegram.ToJson(telegram, Formatting.None);
			// CR LF is appended as on the fake's wire, so parsing must accept the trailing line
			// end.
			Telegram back = JsonConvert.DeserializeObject<Telegram>(line + "\r\n");

			Assert.DoesNotContain("\n", line);
			Assert.Contains(expected, line);
			Assert.IsType(data.GetType(), back.Payload.Data);
			// Serializing the parsed telegram again must give identical text, so the round trip
			// neither loses nor alters a field.
			Assert.Equal(line, Telegram.ToJson(back, Formatting.None));
		}

		[Fact]
		public void GetParamDescription_CollectsPackagesInOrder_SkippingARepeat()
		{
			// Package 1 arrives twice; the six expected codes show that the second copy is not
			// added again.
			FakeInstrument instrument = new FakeInstrument() { PackageOrder = new[] { 0, 1, 1, 2 } };
			List<int> progress = new List<int>();

			List<ParamDescription> descriptions = TelegramCommunication.GetParamDescription("pc", "", "", "ch1", true,
				DataGetParamDescriptionReqV1.ContentE.CodeValue, DataGetParamDescriptionReqV1.PersistencyE.Persistent, DataGetParamDescriptionReqV1.ModeE.All, "*",
				instrument, null, (min, max, value, timeoutInMs, message, telegram) => progress.Add(value), () => false);

			Assert.Equal(new[] { "ch1.0", "ch1.1", "ch1.2", "ch1.3", "ch1.4", "ch1.5" }, descriptions.Select(d => d.FullCode));
			Assert.Equal("Persistent5", descriptions[5].Value);
			// The callback is still called for the repeat: packages 0, 1, 1, 2 record 1, 2, 2, 3.
			Assert.Equal(new[] { 1, 2, 2, 3 }, progress);
		}

		[Fact]
		public void GetParameters_ErrorReply_IsReportedAsFirmwareError()
		{
			TelegramCommunication.ProgressMessages messages = new TelegramCommunication.ProgressMessages();

			// "sn" is known but "bogus" is not, so the fake sends an error reply; the library
			// returns null and hands out the error data through payloadData.
			List<TelegramCommunication.Parameter> values = TelegramCommunication.GetParameters("pc", "G1_123", "Main", new List<string>() { "sn", "bogus" }, new FakeInstrument(), messages, out DataBase payloadData);

			Assert.Null(values);
			Assert.IsType<DataCmnErrorV1>(payloadData);
			// The text is prefixed with the method name, the destination and the label, followed
			// by the fake's error.
			Assert.Equal("GetParameters: G1_123 | Main: Unknown parameter bogus", messages.ErrorsAsString);
		}
	}
}
