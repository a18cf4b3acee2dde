/*
 * Common base for sequence configurations, tracking a run status and a cancel flag for binding. It
 * passes SequenceProgress reports to registered callbacks, either directly or through the WPF
 * dispatcher. StopExecution only sets Cancel, and every Status assignment clears it again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DRASATIX.WPF.Tools.Communication.TelegramSequences;

public abstract class SequenceConfigBase: INotifyPropertyChanged, ICancelation
{
    /// <summary>
    /// Ready is the first member and is also the initial value of _status.
    /// </summary>
    public enum StatusE
    {
        Ready,
        Running,
        Success,
        Error,
        Cancelled
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private bool _cancel = false;
    private StatusE _status = StatusE.Ready;

    protected SequenceProgress progressData;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public bool Cancel
    {
        get => _cancel;
        set
        {
            _cancel = value;
            OnPropertyChanged();
        }
    }

    public StatusE Status
    {
        get => _status;
        set
        {
            _status = value;
            // Any status assignment, Running included, resets Cancel, so a stop request made
            // before the next status change is cleared.
            Cancel = false;
            OnPropertyChanged();
        }
    }

    private class Registration
    {
        public System.Action<SequenceProgress> Progress { get; set; }
        public bool DoInvoke { get; set; }
    }

    private List<Registration> _progressRegistrations = new List<Registration>();

    public void RegisterProgress(Action<SequenceProgress> progress, bool doInvoke = false)
    {
        // A delegate equal to one already stored, meaning the same method and target, is ignored,
        // and the first DoInvoke flag is kept.
        if (!_progressRegistrations.Any(r => r.Progress == progress))
            _progressRegistrations.Add(new Registration() { Progress = progress, DoInvoke = doInvoke});
    }

    public void UnregisterProgress(Action<SequenceProgress> progress)
    {
        var existingRegistration = _progressRegistrations.FirstOrDefault(r => r.Progress == progress);

        if (existingRegistration != null)
            _progressRegistrations.Remove(existingRegistration);
    }

    public void NotifyProgress(SequenceProgress obj)
    {
        // Callbacks run in registration order. Those with DoInvoke block through Dispatcher.Invoke
        // until they finish on the UI thread. Callbacks must not register or unregister during
        // this loop, because changing a List while enumerating it throws.
        foreach (var registration in _progressRegistrations)
        {
            if (registration.DoInvoke)
            {
                Application.Current.Dispatcher.Invoke(() => registration.Progress(obj));
            }
            else
            {
                registration.Progress(obj);
            }
        }
    }

    public void StopExecution()
    {
        Cancel = true;
    }
}
