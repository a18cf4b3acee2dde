using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;
using Driver = HG101Driver.HG101Driver;
using Wrapper = HG101Wrapper.HG101Wrapper;

namespace EldeTra.Tests
{
	/// <summary>
	/// HG101Wrapper and HG101Driver against stand-in generators at the far end of socat pty pairs.
	/// </summary>
	public class HG101Tests : IClassFixture<HG101Tests.Bench>
	{
		private readonly Bench _bench;
		private readonly Wrapper _hg101 = new Wrapper();

		public HG101Tests(Bench bench)
		{
			_bench = bench;
			Driver.OpenPort = portName => new Pty(portName, 500);
			Driver.PortNames = new[] { bench.Other.PortName, bench.Generator.PortName };
		}

		[Fact]
		public void Connect_FindsTheGeneratorByItsIdentification()
		{
			double fw = 0;
			_bench.Generator.Silent = true;
			try
			{
				Assert.Equal(Wrapper.ResultE.ERRONEOUS, _hg101.Connect());
			}
			finally
			{
				_bench.Generator.Silent = false;
			}
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.Connect());
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.GetFirmware(ref fw));
			Assert.Equal(1.05, fw);
		}

		[Fact]
		public void GetRH_ReturnsTenthsOfPercent()
		{
			double rh = 0;
			_bench.Generator.Rh = 412;
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.Connect());
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.GetRH(ref rh));
			Assert.Equal(412, rh);
		}

		[Fact]
		public void GetTemperature_ReturnsDegreesCelsius()
		{
			double t = 0;
			_bench.Generator.T = 224;
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.Connect());
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.GetTemperature(ref t));
			Assert.Equal(22.4, t, 9);
		}

		[Fact]
		public void SetRHw_WritesTheSetpoint()
		{
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.Connect());
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.SetRHw(157));
			Assert.Equal(157, _bench.Generator.RhSet);
		}

		[Fact]
		public void SetManualMode_SwitchesControlOff()
		{
			_bench.Generator.Ctrl = 1;
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.Connect());
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.SetManualMode());
			Assert.Equal(0, _bench.Generator.Ctrl);
		}

		[Fact]
		public void SilentGenerator_TimesOutAsFailure()
		{
			double rh = -1;
			Assert.Equal(Wrapper.ResultE.SUCCESS, _hg101.Connect());
			_bench.Generator.Silent = true;
			try
			{
				Assert.Equal(Wrapper.ResultE.ERRONEOUS, _hg101.GetRH(ref rh));
				Assert.Equal(-1, rh);
			}
			finally
			{
				_bench.Generator.Silent = false;
			}
		}

		/// <summary>
		/// Two stand-in devices: the HG-101 and, on a port scanned before it, another generator.
		/// </summary>
		public class Bench : IDisposable
		{
			public FakeGenerator Other { get; } = new FakeGenerator("Fensor HG-201");
			public FakeGenerator Generator { get; } = new FakeGenerator("Fensor HG-101");

			public void Dispose()
			{
				Other.Dispose();
				Generator.Dispose();
			}
		}

		/// <summary>
		/// Stand-in humidity generator on the far end of a socat pty pair; answers each "\r"-ended
		/// command from its own state.
		/// </summary>
		public class FakeGenerator : IDisposable
		{
			private static int _count;
			private readonly Process _socat;
			private readonly string _link;
			private readonly Pty _port;
			private readonly Thread _thread;
			private volatile bool _stop;

			public string PortName { get; }
			public volatile bool Silent;
			public double Rh = 157, T = 224, RhSet = 0, Ctrl = 1;

			public FakeGenerator(string id)
			{
				_link = "/tmp/hg101-" + Process.GetCurrentProcess().Id + "-" + Interlocked.Increment(ref _count);
				PortName = _link + "a";
				_socat = Process.Start(new ProcessStartInfo("socat",
					"pty,raw,echo=0,link=" + PortName + " pty,raw,echo=0,link=" + _link + "b") { UseShellExecute = false });
				for (int i = 0; i < 50 && !(File.Exists(PortName) && File.Exists(_link + "b")); i++)
				{
					Thread.Sleep(100);
				}
				_port = new Pty(_link + "b", 100);
				_thread = new Thread(() => Serve(id)) { IsBackground = true };
				_thread.Start();
			}

			private void Serve(string id)
			{
				StringBuilder command = new StringBuilder();
				while (!_stop)
				{
					int b;
					try
					{
						b = _port.ReadByte();
					}
					catch (TimeoutException)
					{
						continue;
					}
					if (b != '\r')
					{
						command.Append((char)b);
						continue;
					}
					string answer = Silent ? null : Answer(id, command.ToString());
					command.Clear();
					if (answer != null)
					{
						byte[] send = Encoding.ASCII.GetBytes(answer + "\r");
						_port.Write(send, 0, send.Length);
					}
				}
			}

			private string Answer(string id, string command)
			{
				string[] set = command.Split('=');
				switch (set[0])
				{
					case ":ID?": return id;
					case ":FW?": return "1.05";
					case ":RH?": return Rh.ToString(CultureInfo.InvariantCulture);
					case ":T?": return T.ToString(CultureInfo.InvariantCulture);
					case ":SETRH": RhSet = double.Parse(set[1], CultureInfo.InvariantCulture); return set[1];
					case ":SETCTRL": Ctrl = double.Parse(set[1], CultureInfo.InvariantCulture); return set[1];
					default: return null;
				}
			}

			public void Dispose()
			{
				_stop = true;
				_thread.Join();
				_port.Dispose();
				_socat.Kill();
				_socat.WaitForExit();
				File.Delete(_link + "a");
				File.Delete(_link + "b");
			}
		}

		/// <summary>
		/// One end of a pty pair through libc, read with a timeout: Mono's SerialPort cannot open a
		/// pty (setting DTR fails with ENOTTY).
		/// </summary>
		public sealed class Pty : Stream
		{
			private struct PollFd
			{
				public int Fd;
				public short Events;
				public short Revents;
			}

			[DllImport("libc", SetLastError = true)]
			private static extern int open(string path, int flags);
			[DllImport("libc")]
			private static extern int close(int fd);
			[DllImport("libc")]
			private static extern int poll(ref PollFd fd, uint count, int timeoutInMs);
			[DllImport("libc")]
			private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
			[DllImport("libc")]
			private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

			private int _fd;
			private readonly int _timeoutInMs;

			public Pty(string path, int timeoutInMs)
			{
				_fd = open(path, 2 | 0x100 | 0x800); // O_RDWR | O_NOCTTY | O_NONBLOCK
				_timeoutInMs = timeoutInMs;
				if (_fd < 0)
				{
					throw new IOException("cannot open " + path);
				}
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				byte[] b = new byte[count];
				int deadline = Environment.TickCount + _timeoutInMs;
				int n;
				while ((n = (int)read(_fd, b, (IntPtr)count)) <= 0)
				{
					if (deadline - Environment.TickCount <= 0)
					{
						throw new TimeoutException();
					}
					PollFd p = new PollFd { Fd = _fd, Events = 1 }; // POLLIN
					poll(ref p, 1, Math.Max(1, deadline - Environment.TickCount));
				}
				Array.Copy(b, 0, buffer, offset, n);
				return n;
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				byte[] b = new byte[count];
				Array.Copy(buffer, offset, b, 0, count);
				write(_fd, b, (IntPtr)count);
			}

			protected override void Dispose(bool disposing)
			{
				if (_fd >= 0)
				{
					close(_fd);
					_fd = -1;
				}
				base.Dispose(disposing);
			}

			public override bool CanRead => true;
			public override bool CanWrite => true;
			public override bool CanSeek => false;
			public override long Length => throw new NotSupportedException();
			public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();
		}
	}
}
