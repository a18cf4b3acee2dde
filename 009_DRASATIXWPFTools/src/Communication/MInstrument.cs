/*
 * Holds one instrument's identity and connection fields for WPF data binding, and checks the four
 * identity fields through IDataErrorInfo. It also turns progress reports from its firmware update
 * configuration into a Status text. The constructor registers ActProgress on the config object
 * created with the instance, so each progress notice from that object rewrites Status and raises
 * PropertyChanged. A config assigned later through the FirmwareUpdateConfig setter does not get
 * that registration here.
 */
using System.ComponentModel;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Contexts;
using System.Windows.Controls;
using DRASATIX.WPF.Tools.Communication.TelegramSequences;

namespace DRASATIX.WPF.Tools.Communication;

public class MInstrument : INotifyPropertyChanged, IDataErrorInfo, ICommunicator
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private bool _validationSuccess = true;

    private string _id = "";

    private string _option = "";
    private string _sn = "";
    private string _fwVer = "";

    private string _communication = "";
    private ICommunication _comm = null;
    private SequenceFirmwareUpdateConfig _firmwareUpdateConfig = new SequenceFirmwareUpdateConfig();
    private string _status = "";

    #region IDataErrorInfo
    public string Error => null;

    /// <summary>
    /// WPF asks for each bound property by name, and an empty string means valid. Only Id, Option,
    /// Sn and FwVer are checked; any other name yields an empty string.
    /// </summary>
    public string this[string columnName]
    {
        get
        {
            var result = string.Empty;
            // Validate
            if ((columnName == "Id") && string.IsNullOrEmpty(this.Id))
                result = "Id is mandatory";
            if ((columnName == "Option") && string.IsNullOrEmpty(this.Option))
                result = "Option is mandatory";
            if ((columnName == "Sn") && string.IsNullOrEmpty(this.Sn))
                result = "Sn is mandatory";
            if ((columnName == "FwVer") && string.IsNullOrEmpty(this.FwVer))
                result = "FwVer is mandatory";

            // This reflects only the property checked last, so a failing Id followed by a query
            // for a filled Sn sets it back to true.
            ValidationSuccess = string.IsNullOrEmpty(result) ? true : false;
            return result;
        }
    }
    #endregion

    public string Label => Navigation;

    /// <summary>
    /// This raises no PropertyChanged, so bindings are not told when it changes.
    /// </summary>
    public bool ValidationSuccess
    {
        get => _validationSuccess;
        set => _validationSuccess = value;
    }

    public string Id
    {
        get => _id;
        set
        {
            _id = value;
            OnPropertyChanged(nameof(Id));
            // Navigation is derived from Id and Sn, so its bindings need a notice here too.
            OnPropertyChanged(nameof(Navigation));
        }
    }

    public string Option
    {
        get => _option;
        set
        {
            _option = value;
            OnPropertyChanged(nameof(Option));
        }
    }

    // SN
    public string Sn
    {
        get => _sn;
        set
        {
            _sn = value;
            OnPropertyChanged(nameof(Sn));
            OnPropertyChanged(nameof(Navigation));
        }
    }

    public string FwVer
    {
        get => _fwVer;
        set
        {
            _fwVer = value;
            OnPropertyChanged(nameof(FwVer));
        }
    }

    public string Navigation
    {
        get
        {
            // Id and Sn are joined with an underscore when at least one is set, so Id "A" with an
            // empty Sn gives "A_". Both null or empty give null.
            if (!string.IsNullOrEmpty(this.Id) || !string.IsNullOrEmpty(Sn))
                return this.Id + "_" + Sn;
            else
                return null;
        }
    }

    public string Communication
    {
        get => _communication;
        set
        {
            _communication = value;
            OnPropertyChanged(nameof(Communication));
        }
    }

    public ICommunication Comm
    {
        get => _comm;
        set
        {
            _comm = value;
            OnPropertyChanged(nameof(Comm));
        }
    }

    public SequenceFirmwareUpdateConfig FirmwareUpdateConfig
    {
        get => _firmwareUpdateConfig;
        set
        {
            _firmwareUpdateConfig = value;
            OnPropertyChanged(nameof(FirmwareUpdateConfig));
        }
    }

    /// <summary>
    /// The relative path is resolved against the process's current working directory.
    /// </summary>
    public string LogDirectory { get; set; } = @".\log";

    private CommonSettings _settings;

    public CommonSettings Settings
    {
        get => _settings;
        set
        {
            _settings = value;
            OnPropertyChanged();
        }
    }

    public string Status
    {
        get => _status;
        set
        {
            _status = value;
            OnPropertyChanged();
        }
    }

    public MInstrument()
    {
        // The callback is registered without dispatcher invocation, so ActProgress runs on
        // whichever thread calls NotifyProgress.
        FirmwareUpdateConfig.RegisterProgress(ActProgress);
    }

    private void ActProgress(SequenceProgress progress)
    {
        // The layout depends on which Max is positive. With Value 2, Max 5, Info "Flash", Sub
        // 10/40 and no sub info, the result is "2/5 Flash | 10/40 ". Each += assigns Status again,
        // so one report raises several PropertyChanged events carrying partial text.
        if (progress.Sub.Max > 0)
        {
            Status = $"{progress.Value}/{progress.Max} ";

            if (!string.IsNullOrEmpty(progress.Info))
            {
                Status += progress.Info + " ";
            }

            Status += $"| {progress.Sub.Value}/{progress.Sub.Max} ";

            if (!string.IsNullOrEmpty(progress.Sub.Info))
            {
                Status += progress.Sub.Info + " ";
            }
        }
        else if (progress.Max > 0)
        {
            Status = $"{progress.Value}/{progress.Max} ";

            if (!string.IsNullOrEmpty(progress.Info))
            {
                Status += progress.Info + " ";
            }
        }
        else
        {
            // With no counts, only Info and a trailing space remain, and a null Info gives " ".
            Status = progress.Info + " ";
        }
    }
}
