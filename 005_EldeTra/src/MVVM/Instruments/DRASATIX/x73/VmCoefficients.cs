namespace EldeTra.MVVM.Instruments.DRASATIX.x73
{
    /// <summary>
    /// View model of UcCoefficients: the coefficient set its buttons act on.
    /// </summary>
    public class VmCoefficients
    {
        public VmCoefficients()
            : this(new MCoefficients())
        {
        }

        public VmCoefficients(MCoefficients model)
        {
            Model = model;
        }

        public MCoefficients Model { get; private set; }
    }
}
