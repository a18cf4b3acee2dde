/*
 * Declares small contracts for communicating objects: a cancellation flag, a validity check for a
 * response string, and a precision-mode enum.
 */
namespace DRASATIX.WPF.Tools.Communication
{
    public interface ICommunicator
    {
        ICommunication Comm { get; set; }
        string Label { get; }
        string LogDirectory { get; set; }
    }

    public enum PrecisionModeE {FixPrecision, PrecisionOfExpected, PrecisionOfTest}
    public interface ICancelation
    {
        bool Cancel { get; set; }
    }

    public interface IExpectedResponse
    {
        bool IsValid(string response);
    }
}
