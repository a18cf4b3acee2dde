/*
 * Holds one measurement channel's readings for data binding, raising PropertyChanged from most
 * setters and for the text properties derived from them. Setting Ohms is what drives the derived
 * state: it converts the value into Temperature through the attached probe and refreshes the
 * background brush. The probe is created in the constructor and can be replaced through Probe,
 * which also refreshes Label.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

using EldeTra.MVVM.T12;

namespace EldeTra.MVVM.Instruments.DRASATIX.T12Common
{
  public class T12Channel
     : INotifyPropertyChanged
  {
    bool connected = false;
    int channelNo = -1;
    string label = "label";
    bool hasNewValue = false;
    double raw = 0d;
    string rawText = "";
    double ohms = 0d;
    double temperature = 0d;

    public Color BackgroundColor = Colors.Transparent;
    private T12Probe t12Probe;

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, e);
      }
    }
    protected virtual void RaisePropertyChanged(string propertyName)
    {
      PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
      this.OnPropertyChanged(e);
    }

    public string Key { get; set; }

    public int ChannelNo
    {
      get { return channelNo; }
      set
      {
        channelNo = value;
				RaisePropertyChanged("ChannelNo");
      }
    }
    public string Label
    {
      // Built from ChannelNo zero-padded to two digits and the probe's label; channel 3 gives
      // "CH03: " followed by the probe label.
      get { return "CH" + string.Format("{0:D2}", ChannelNo) + ": " + t12Probe.Label; }
      set
      {
        label = value;
        RaisePropertyChanged("Label");
      }
    }
    public bool Connected
    {
      get { return connected; }
      set
      {
        connected = value;
        RaisePropertyChanged("Connected");
        RaisePropertyChanged("ConnectedText");
      }
    }
    public string ConnectedText
    {
      get
      {
        if (connected) return "connected";
        else return "disconnected";
      }
    }
    public bool HasNewValue
    {
      get { return hasNewValue; }
      set
      {
        hasNewValue = value;
        RaisePropertyChanged("HasNewValue");
      }
    }
    public double Raw
    {
      get { return raw; }
      set
      {
        raw = value;
        RaisePropertyChanged("Raw");
      }
    }
    public string RawText
    {
      get { return rawText; }
      set
      {
        rawText = value;
        RaisePropertyChanged("RawText");
      }
    }
    public double Ohms
    {
      get { return ohms; }
      set
      {
        ohms = value;
        // Temperature is computed before Ohms is announced, so Ohms listeners already see the
        // matching Temperature.
        Temperature = CalcTemp(ohms);
        GetColor();
        RaisePropertyChanged("Ohms");
        RaisePropertyChanged("OhmsText");
      }
    }
    public string OhmsText
    {
      get { return ohms.ToString("f4") + " Ω"; }
    }
    public double Temperature
    {
      get { return temperature; }
      set
      {
        temperature = value;
        RaisePropertyChanged("Temperature");
        RaisePropertyChanged("TemperatureText");
      }
    }
    public string TemperatureText
    {
      get
      {
        // Connected's setter doesn't raise TemperatureText, so this text refreshes on the next
        // Temperature change.
        if (!Connected) return "NC";
        return temperature.ToString("f3") + " °C";
      }
    }
    public Brush BackgroundBrush
    {
      get
      {
        // A new brush is created on every read, so a BackgroundColor change shows only once
        // BackgroundBrush is announced.
        return new SolidColorBrush(BackgroundColor);
      }
    }


    #region T12

    public T12Probe Probe
    {
      get { return t12Probe; }
      set {
        t12Probe = value;
        RaisePropertyChanged("Probe");
        RaisePropertyChanged("Label");
      }
    }


    #endregion T12

    public T12Channel()
    {
      t12Probe = new T12Probe();
    }

    private void GetColor()
    {
      // A connected channel keeps its current color, but listeners are notified either way.
      if (!Connected)
      {
        BackgroundColor = Colors.Transparent;
      }
      RaisePropertyChanged("BackgroundBrush");
    }

    private double CalcTemp(double ohms)
    {
      // Values below -900 pass through unconverted; -999 yields a Temperature of -999.
      if (ohms < -900) 
        return ohms; // Raw value instead of ohms.

      // Any mode other than the two ITS90 modes falls through to the CVD calculation.
      if (t12Probe.TemperatureCalculationMode == CalculationMode.ITS90)
        return t12Probe.calcITS90Celsius(ohms);
      else if (t12Probe.TemperatureCalculationMode == CalculationMode.ITS90SubRange5)
        return t12Probe.calcITS90SubRange5Celsius(ohms);

      return t12Probe.calcCVD(ohms);
    }

  }

}
