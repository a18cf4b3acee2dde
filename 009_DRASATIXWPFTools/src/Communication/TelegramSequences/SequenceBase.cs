/*
 * Base for telegram sequences: it provides property change notification and a protected
 * SequenceProgress field for derived classes to fill.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DRASATIX.WPF.Tools.Communication.TelegramSequences;

public abstract class SequenceBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected SequenceProgress _progressData;
}
