/*
 * Declares an empty internal class with no members or behavior.
 */
using System.Windows;

namespace EldeTra.MVVM.Instruments._Shared.UserLogin
{
    class VMUserLogin
    {
    }
}
