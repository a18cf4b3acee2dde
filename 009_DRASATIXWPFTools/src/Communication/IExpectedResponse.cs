namespace DRASATIX.WPF.Tools.Communication
{
    /// <summary>
    /// A check of an instrument's reply against the value that was written.
    /// </summary>
    public interface IExpectedResponse
    {
        /// <summary>
        /// True when the reply matches the expectation.
        /// </summary>
        bool IsValid(string response);
    }

    /// <summary>
    /// How ExpectedResponseDouble gets its tolerance: fixed as given, or 1e-5 of the expected
    /// value, or 1e-5 of the reply.
    /// </summary>
    public enum PrecisionModeE
    {
        FixPrecision,
        PrecisionOfExpected,
        PrecisionOfTest
    }
}
