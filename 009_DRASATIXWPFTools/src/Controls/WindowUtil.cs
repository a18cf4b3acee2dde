using System.Windows;

namespace DRASATIX.WPF.Tools.Controls

{
    /// <summary>
    /// IClosable lets a caller close a dialog and set its result without depending on the Window
    /// type.
    /// </summary>
    public class WindowUtil
    {
        /// <summary>
        /// Interface that represents something that can be closed with a dialog result
        /// </summary>
        public interface IClosable
        {
            /// <summary>
            /// Closes the window
            /// </summary>
            void Close();

            /// <summary>
            /// Sets the dialog result
            /// </summary>
            /// <param name="result"></param>
            void SetDialogResult(bool result);
        }

    }
}
