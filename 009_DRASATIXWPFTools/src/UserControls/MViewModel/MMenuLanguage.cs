using DRASATIX.WPF.Tools.Command;

namespace DRASATIX.WPF.Tools.UserControls.MViewModel
{
    /// <summary>
    /// Model behind VmMenuLanguage.
    /// </summary>
    public class MMenuLanguage : ObservableClass
    {
    }

    /// <summary>
    /// Model behind VmMenuUnits.
    /// </summary>
    public class MMenuUnits : ObservableClass
    {
    }
}
