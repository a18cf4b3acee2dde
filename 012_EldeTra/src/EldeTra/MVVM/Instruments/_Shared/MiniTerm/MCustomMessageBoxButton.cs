/*
 * Plain data holder describing one button of a custom message box.
 */
namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
    public class MCustomMessageBoxButton
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public bool IsDefault { get; set; }
    }
}
