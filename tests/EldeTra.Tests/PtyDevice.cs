using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace EldeTra.Tests
{
	/// <summary>
	/// A stand-in instrument at the far end of a socat pty pair: the program opens ProgramEnd, the
	/// stand-in reads and answers on Port (read timeout 100 ms unless given) in Serve, which its own thread calls
	/// over and over until it is disposed; a read timeout ends just that call.
	/// </summary>
	public abstract class PtyDevice : IDisposable
	{
		private readonly Process _socat;
		private readonly Thread _thread;
		private readonly string _deviceEnd;
		private volatile bool _stop;

		/// <summary>The program's end of the pair.</summary>
		public string ProgramEnd { get; }

		/// <summary>The device's end of the pair, open.</summary>
		protected SerialPort Port { get; }

		/// <param name="name">part of the links' names in the temp folder</param>
		/// <param name="baudRate">baud rate of the device's end</param>
		/// <param name="programEnd">where to link the program's end instead of the temp folder</param>
		/// <param name="readTimeoutInMs">read timeout of Port</param>
		protected PtyDevice(string name, int baudRate, string programEnd = null, int readTimeoutInMs = 100)
		{
			DrasatixWpfToolsTests.PtyShim.Install();
			string baseName = Path.Combine(Path.GetTempPath(), "eldetra-" + name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			ProgramEnd = programEnd ?? baseName + "-a";
			_deviceEnd = baseName + "-b";
			_socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={ProgramEnd} pty,raw,echo=0,link={_deviceEnd}") { UseShellExecute = false });
			for (int i = 0; i < 100 && !(File.Exists(ProgramEnd) && File.Exists(_deviceEnd)); i++)
			{
				Thread.Sleep(50);
			}
			Port = new SerialPort(_deviceEnd, baudRate) { ReadTimeout = readTimeoutInMs };
			Port.Open();
			_thread = new Thread(Run) { IsBackground = true };
			_thread.Start();
		}

		/// <summary>Reads a request (or a part of one) from Port and answers it.</summary>
		protected abstract void Serve();

		private void Run()
		{
			while (!_stop)
			{
				try
				{
					Serve();
				}
				catch (TimeoutException)
				{
				}
			}
		}

		public void Dispose()
		{
			_stop = true;
			_thread.Join();
			Port.Close();
			try { _socat.Kill(); } catch (InvalidOperationException) { }
			_socat.WaitForExit();
			_socat.Dispose();
			// Killed, socat leaves its links behind; a stale one would stay in the port list.
			File.Delete(ProgramEnd);
			File.Delete(_deviceEnd);
		}
	}
}
