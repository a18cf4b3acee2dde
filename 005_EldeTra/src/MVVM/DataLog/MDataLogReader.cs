using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.instruments;

namespace EldeTra.MVVM.DataLog
{
    /// <summary>
    /// The MDataLogReader is the interface between the view model MDataLog.cs and the View VDataLog. 
    /// The class provide the data collected by the MDataLogReader.
    /// </summary>
    public class MDataLogReader : MBasicInstrumentReader
    {
        #region Private methods

        /// <summary>
        /// Private constructor.
        /// </summary>
        /// <param name="iosp">The binary port.</param>
        /// <param name="data">The instrument data.</param>
        /// <param name="debugMode">Debug information. </param>
        private MDataLogReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode, false, false)
        {
            // Every data-log reader gets a mini terminal at construction.
            AddMiniTerm();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// CreateObject. Check the provided information and Open connections to instrument.
        /// If a problem occur set state to Disconnected.
        /// </summary>
        /// <param name="iosp">The communication port</param>
        /// <param name="data">The instrument data.</param>
        /// <param name="debugMode">The debug informat</param>
        /// <returns>The new created object.</returns>
        public static MDataLogReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            // A reader still in Undefined after construction is promoted to Ready; any other state
            // means setup failed and the caller receives null, so it must check the result.
            MDataLogReader tbRmReader = new MDataLogReader(iosp, data, debugMode);
            if (tbRmReader.State == StateE.Undefined)
            {
                tbRmReader.State = StateE.Ready;
            }

            if (tbRmReader.State != StateE.Ready)
            {
                return null;
            }
            else
            {
                return tbRmReader;
            }
        }


        /// <summary>
        /// Perform additional work.
        /// </summary>
        protected override void DoAdditionalWork()
        {
        }
        #endregion

    }
}
