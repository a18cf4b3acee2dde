namespace EldeTra.MVVM.Instruments.DRASATIX.x73
{
    /// <summary>
    /// View model of the x73 coefficient window: the configuration and one coefficient view model
    /// per PT100.
    /// </summary>
    public class VmX73Config
    {
        public VmX73Config()
            : this(new MX73Config(new MCoefficients(), new MCoefficients()))
        {
        }

        public VmX73Config(MX73Config model)
        {
            Model = model;
            Mirror = new VmCoefficients(model.MirrorCoefficients);
            External = new VmCoefficients(model.ExternalCoefficients);
        }

        public MX73Config Model { get; private set; }

        public VmCoefficients Mirror { get; private set; }

        public VmCoefficients External { get; private set; }
    }
}
