/*
 * Turns a bool outcome into a result message with a colour, and wraps it as a progress update that
 * by default also asks for an increment.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace DRASATIX.WPF.Tools.UserControls.Progress
{

    public class ResultInfo
    {
        public string Message { get; set; }

        public Color Color { get; set; }
    }

    public class ProgressInfoResult : ProgressInfoBase
    {

        public static ResultInfo Convert(bool ok, Dictionary<bool, string> resultMapping = null)
        {

            // With no mapping given, true maps to "Success" and false to "Error"; a custom mapping
            // lacking the key for ok makes the indexer below throw KeyNotFoundException.
            resultMapping ??= new Dictionary<bool, string>() { { true, "Success" }, { false, "Error" } };

            ResultInfo result = new ResultInfo()
            {
                Message = resultMapping[ok],
            };

            // For example, ok = false with the default mapping yields "Error" coloured Red.
            if (ok)
            {
                result.Color = Colors.LightGreen;
            }
            else
            {
                result.Color = Colors.Red;
            }

            return result;
        }


        public ResultInfo Result { get; set; } = new ResultInfo();



        private ProgressInfoResult()
        {

        }

        /// <summary>
        /// The ResultInfo from the property initializer is replaced here by the converted one.
        /// </summary>
        public ProgressInfoResult(bool ok, bool increment = true, Dictionary<bool, string> resultMapping = null)
        {
            Result = Convert(ok, resultMapping);


            Increment = increment;


        }
    }
}
