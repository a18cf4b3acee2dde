/*
 * Provides a value derived from one key of an MBasicInstrumentData model. GetCalculatedValue
 * checks readiness and then calls the overridable DoCalculation, which in this base class returns
 * the source's SI value for SourceKey; subclasses can override it to compute another quantity from
 * the same source.
 */
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Physics;

namespace EldeTra.MVVM.Basic
{
    public class MBasicInstrumentCalculatedValue
    {
        public enum CorrectionMode
        {
            Polynomial,
        }

        protected bool IsReady;
        private readonly string _key;

        protected MBasicInstrumentData SourceModel;
        protected string SourceKey;

        public CorrectionMode Mode { get; set; }

        private string ModeToString(CorrectionMode mode)
        {
            string res;

            if (mode == CorrectionMode.Polynomial)
                res = "Polynomial";
            else
                res = "Unknown";

            return res;
        }

        private CorrectionMode StringToMode(string mode)
        {
            // Every string, recognised or not, maps to Polynomial, the enum's only member.
            if (mode == "Polynomial")
                return CorrectionMode.Polynomial;

            return CorrectionMode.Polynomial;
        }

        public string Key
        {
            get
            {
                return _key;
            }
        }

        public MBasicInstrumentCalculatedValue(string key, MBasicInstrumentData source, string sourceKey)
        {
            _key = key;

            SourceModel = source;
            SourceKey = sourceKey;

            IsReady = true;

            if (source == null)
                IsReady = false;
        }

        public double GetCalculatedValue()
        {
            // IsReady is false when the constructor got a null source, so -999 is returned instead
            // of reading SourceModel.
            if (!IsReady)
                return -999;

            return DoCalculation();
        }

        protected virtual double DoCalculation()
        {
            return (SourceModel.GetValueInUnitSI(SourceKey));
        }
    }
}
