/*
 * Exposes a map from values to display strings, plus a property path.
 */
using System.Collections.Generic;

namespace DRASATIX.WPF.Tools.UserControls.Menu.Expanders
{
    interface IVmMenuRadiobutton
    {
        Dictionary<object, string> EnumInfo { get; }

        string GetPropertyPath();

    }
}
