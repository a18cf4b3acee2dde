using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace HG101Driver
{
  /// <summary>
  /// Serial half of the driver: the HG-101 talks ASCII at 9600 baud, 8N1, each command and each
  /// answer ended by "\r" (the program's HG-101/HG-201 profiles).
  /// </summary>
  public partial class HG101Driver
  {

    #region declaration

    /// <summary>
    /// Answer to ":ID?" by which the generator is recognised.
    /// </summary>
    private const string IdnConfirm = "Fensor HG-101";

    private const string Terminator = "\r";

    private const int TimeoutInMs = 500;

    /// <summary>
    /// Ports connection() looks for the generator on, in this order; null means every serial port
    /// of the machine.
    /// </summary>
    public static string[] PortNames { get; set; }

    /// <summary>
    /// Port on which the generator answered last. Static, because every wrapper call builds a new
    /// driver.
    /// </summary>
    private static string _portName;

    private static readonly object _lockObject = new object();
    #endregion

    #region Private functies

    /// <summary>
    /// Keeps the port found last while the generator still answers there; otherwise looks for it
    /// on the ports again.
    /// </summary>
    private ResultE connection()
    {
      lock (_lockObject)
      {
        if (_portName != null && Request(_portName, ":ID?") == IdnConfirm)
        {
          return ResultE.SUCCESS;
        }

        _portName = null;
        foreach (string portName in PortNames ?? SerialPort.GetPortNames())
        {
          if (Request(portName, ":ID?") == IdnConfirm)
          {
            _portName = portName;
            return ResultE.SUCCESS;
          }
        }
        return ResultE.ERRONEOUS;
      }
    }

    /// <summary>
    /// RH setpoint in tenths of a percent (157 for 15.7 %RH), sent as given.
    /// </summary>
    private ResultE ecrirRH(double RHw)
    {
      return Command(":SETRH=" + RHw.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Manual mode: the humidity control is switched off; the next RH setpoint ends it.
    /// </summary>
    public ResultE manuel()
    {
      return Command(":SETCTRL=0");
    }

    private ResultE lirefw(ref double fw)
    {
      double value;
      if (!Query(":FW?", out value))
      {
        return ResultE.ERRONEOUS;
      }
      firmver = value;
      fw = value;
      return ResultE.SUCCESS;
    }

    /// <summary>
    /// RH in tenths of a percent, as the generator gives it.
    /// </summary>
    private ResultE lireRH(ref double rh)
    {
      double value;
      if (!Query(":RH?", out value))
      {
        return ResultE.ERRONEOUS;
      }
      rh = value;
      return ResultE.SUCCESS;
    }

    /// <summary>
    /// Temperature in °C; the generator gives tenths of a degree (224 for 22.4 °C).
    /// </summary>
    private ResultE liretemperature(ref double temperature)
    {
      double value;
      if (!Query(":T?", out value))
      {
        return ResultE.ERRONEOUS;
      }
      temperature = value / 10;
      return ResultE.SUCCESS;
    }

    private ResultE Command(string command)
    {
      return _portName != null && Request(_portName, command) != null ? ResultE.SUCCESS : ResultE.ERRONEOUS;
    }

    private bool Query(string command, out double value)
    {
      value = 0;
      string answer = _portName != null ? Request(_portName, command) : null;
      return answer != null && double.TryParse(answer, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Sends one command on the port and returns the answer line, or null when the port cannot
    /// be opened or nothing comes back in time.
    /// </summary>
    private static string Request(string portName, string command)
    {
      lock (_lockObject)
      {
        try
        {
          using (Stream port = OpenSerialPort(portName))
          {
            byte[] send = Encoding.ASCII.GetBytes(command + Terminator);
            port.Write(send, 0, send.Length);

            StringBuilder answer = new StringBuilder();
            for (int b = port.ReadByte(); b != Terminator[0]; b = port.ReadByte())
            {
              if (b < 0)
              {
                return null;
              }
              answer.Append((char)b);
            }
            return answer.ToString().Trim(' ');
          }
        }
        catch (Exception)
        {
          return null;
        }
      }
    }

    /// <summary>
    /// 9600 baud, 8 data bits, no parity, 1 stop bit; reads and writes time out after 500 ms.
    /// Disposing the stream closes the port.
    /// </summary>
    private static Stream OpenSerialPort(string portName)
    {
      SerialPort port = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One);
      port.ReadTimeout = TimeoutInMs;
      port.WriteTimeout = TimeoutInMs;
      port.Open();
      port.DiscardInBuffer();
      return port.BaseStream;
    }

    #endregion
  }
}
