using EldeTra.MVVM.MiniTerm;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
    /// <summary>
    /// Content of a script's custom message box: its text and up to three buttons. A button's
    /// Value is the text the script gave it; the box hands the Value of the pressed button back.
    /// </summary>
    public class MCustomMessageBox
    {
        public string Text { get; set; }
        public MCustomMessageBoxButton LeftButton { get; set; } = new MCustomMessageBoxButton();
        public MCustomMessageBoxButton MiddleButton { get; set; } = new MCustomMessageBoxButton();
        public MCustomMessageBoxButton RightButton { get; set; } = new MCustomMessageBoxButton();

        /// <summary>
        /// Takes the already resolved text and button texts of the script command; the right
        /// button is the default one.
        /// </summary>
        public void Setup(IScriptFx fx, string text, string buttonLeft, string buttonMiddle, string buttonRight)
        {
            Text = text;
            LeftButton = new MCustomMessageBoxButton() { Text = buttonLeft, Value = buttonLeft };
            MiddleButton = new MCustomMessageBoxButton() { Text = buttonMiddle, Value = buttonMiddle };
            RightButton = new MCustomMessageBoxButton() { Text = buttonRight, Value = buttonRight, IsDefault = true };
        }
    }
}
