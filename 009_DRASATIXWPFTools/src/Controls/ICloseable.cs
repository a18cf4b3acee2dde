/*
 * Lets a caller ask an implementer to close its window.
 */
namespace DRASATIX.WPF.Tools.Controls
{
    public interface ICloseable
    {
        void CloseWindow();
    }
}
