/*
 * Passes device operations through to HG101Driver and reports each outcome as this class's own
 * result code. Every method creates a new driver object, makes one call on it and drops it. The
 * class holds no fields, so nothing from Connect is kept by this class for later calls.
 */
using HG101Driver;

namespace HG101Wrapper
{
    public class HG101Wrapper
    {
        /// <summary>
        /// Driver results are turned into these values by comparison, not by casting.
        /// </summary>
        public enum ResultE
        {
            ERRONEOUS = 0,
            SUCCESS = 1
        }

        public ResultE Connect()
        {            
            // Only the driver's ERRONEOUS value maps to failure; any other driver result yields
            // SUCCESS.
            if (HG101Driver.HG101Driver.ResultE.ERRONEOUS == new HG101Driver.HG101Driver().Connect())
            {
                return ResultE.ERRONEOUS;
            }

            return ResultE.SUCCESS;
        }

        /// <summary>
        /// The ref argument goes straight to the driver, so whatever the driver writes to it
        /// reaches the caller, even when ERRONEOUS is returned.
        /// </summary>
        public ResultE GetTemperature(ref double temperature)
        {
            if (HG101Driver.HG101Driver.ResultE.ERRONEOUS == new HG101Driver.HG101Driver().ReceiveDataTemperature(ref temperature))
            {
                return ResultE.ERRONEOUS;
            }

            return ResultE.SUCCESS;
        }

        public ResultE GetRH(ref double rh)
        {
            if (HG101Driver.HG101Driver.ResultE.ERRONEOUS == new HG101Driver.HG101Driver().ReceiveDataRH(ref rh))
            {
                return ResultE.ERRONEOUS;
            }

            return ResultE.SUCCESS;
        }

        public ResultE SetRHw(double RHw)
        {
            if (HG101Driver.HG101Driver.ResultE.ERRONEOUS == new HG101Driver.HG101Driver().SendData(RHw))
            {
                return ResultE.ERRONEOUS;
            }

            return ResultE.SUCCESS;
        }

        public ResultE SetManualMode()
        {
            if (HG101Driver.HG101Driver.ResultE.ERRONEOUS == new HG101Driver.HG101Driver().SetManualMode())
            {
                return ResultE.ERRONEOUS;
            }

            return ResultE.SUCCESS;
        }
        public ResultE GetFirmware(ref double fw)
        {
            if (HG101Driver.HG101Driver.ResultE.ERRONEOUS == new HG101Driver.HG101Driver().ReadFirmware(ref fw))
            {
                return ResultE.ERRONEOUS;
            }

            return ResultE.SUCCESS;
        }

        /// <summary>
        /// This returns nothing, so anything manuel produces stays inside the driver call.
        /// </summary>
        public void GetManualCommand()
        {
            new HG101Driver.HG101Driver().manuel();
        }
    }
}
