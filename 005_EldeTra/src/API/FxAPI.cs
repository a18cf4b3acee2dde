/*
 * Forms a transport-independent layer over Controller.Instance. Each query or command forwards to
 * the controller and returns the plain data classes nested here, which GeckoAPI serves over HTTP.
 * InstrumentChannelInfo is the filter shared by reads and writes. Its GetReason chooses between
 * all channels of all instruments, all channels of one instrument, or a single channel, and
 * GetInstrumentChannel(filter) dispatches on that choice. SetInstrumentChannelValue turns the
 * controller's boolean and message into a Result. The class has no fields, so callers can create a
 * new instance per call.
 */
using EldeTra.Core;
using EldeTra.instruments;
using NLog;
using System;
using System.Collections.Generic;

namespace EldeTra.API
{
    public class FxAPI
    {
        #region Class InstrumentInfo
        /// <summary>
        /// Identifies one instrument by model key and serial number. ToString joins them with a
        /// space, so ModelKey "M" and SN "1" give "M 1".
        /// </summary>
        public class InstrumentInfo
        {
            public string ModelKey { get; set; }
            public string SN { get; set; }
            public override string ToString()
            {
                return ModelKey + " " + SN;
            }
        }
        #endregion

        #region Class ChannelData
        public class ChannelData
        {
            public string Key { get; set; }
            public string Label { get; set; }
            public Double Value { get; set; }
            public string Unit { get; set; }

            public override string ToString()
            {
                // Prints all four fields separated by spaces. Value is formatted with the current
                // culture, so 1.5 may appear as 1,5.
                return string.Format("{0} {1} {2} {3}", Key, Label, Value, Unit);
            }
        }
        #endregion

        #region Class Result
        public class Result
        {
            /// <summary>
            /// Unknown is the first member, so a Result whose State was never set reports Unknown.
            /// </summary>
            public enum StateE
            {
                Unknown,
                Error,
                Success,
                Warning
            }

            public StateE State { get; set; }
            public string Message { get; set; }

            public override string ToString()
            {
                // Without a message only the state name is printed, for example "Success". With
                // one the output becomes "Error: Please check 'ChannelKey'".
                if (!string.IsNullOrEmpty(Message))
                {                    
                    return string.Format("{0}: {1}", State, Message);
                }
                else
                {
                    return string.Format("{0}", State);
                }
            }
        }
        #endregion

        #region Class InstrumentDataInfo
        public class InstrumentDataInfo
        {
            public string ModelKey { get; set; }
            public string SN { get; set; }
            public List<ChannelData> Data { get; set; }

            public override string ToString()
            {
                return ModelKey + " " + SN;
            }
        }
        #endregion
    
        #region Class InstrumentChannelInfo
        public class InstrumentChannelInfo
        {
            public enum ReasonE
            {
                AllInstrumentsAllChannels,
                OneInstrumentAllChannels,
                OneInstrumentOneChannel
            }

            /// <summary>
            /// An instrument is selected only when both ModelKey and SN are non-empty. A ChannelKey
            /// without both of them still yields AllInstrumentsAllChannels. Examples: ModelKey "M",
            /// SN "" and ChannelKey "C" give AllInstrumentsAllChannels; ModelKey "M", SN "1" and no
            /// ChannelKey give OneInstrumentAllChannels.
            /// </summary>
            public ReasonE GetReason()
            {
                bool instrumentFilter = !string.IsNullOrEmpty(ModelKey) && !string.IsNullOrEmpty(SN);
                bool channelFilter = !string.IsNullOrEmpty(ChannelKey);

                if (instrumentFilter && channelFilter) return ReasonE.OneInstrumentOneChannel;
                if (!instrumentFilter) return ReasonE.AllInstrumentsAllChannels;
                return ReasonE.OneInstrumentAllChannels;
            }

            public string ModelKey { get; set; }
            public string SN { get; set; }
            public string ChannelKey { get; set; }
        }
        #endregion

        #region Class AllChannels
        /// <summary>
        /// Carries the all-instruments result under a Data property. GeckoAPI's
        /// GetAllChannelsResponse derives from it.
        /// </summary>
        public class AllChannels
        {
            public List<FxAPI.InstrumentDataInfo> Data { get; set; }
        }
        #endregion

        #region Class InstrumentChannels
        /// <summary>
        /// Carries one instrument's channel list under Data. GeckoAPI's
        /// GetInstrumentChannelsResponse derives from it.
        /// </summary>
        public class InstrumentChannels
        {
            public List<FxAPI.ChannelData> Data { get; set; }
        }
        #endregion

        public string GetAppName()
        {
            // Returns a fixed name; nothing is read from the controller.
            return "EldeTra";
        }

        public List<InstrumentInfo> GetConnectedInstruments()
        {
            return Controller.Instance.GetInstruments();
        }

        public List<FxAPI.InstrumentDataInfo> GetAllChannels()
        {
            return Controller.Instance.GetAllChannels();
        }

        public List<FxAPI.ChannelData> GetInstrumentChannels(string modelKey, string sn)
        {
            return Controller.Instance.GetInstrumentChannels(modelKey, sn);
        }

        public ChannelData GetInstrumentChannel(string modelKey, string sn, string channelKey)
        {
            return Controller.Instance.GetInstrumentChannel(modelKey, sn, channelKey);
        }

        /// <summary>
        /// The return type is object because the three reasons produce different shapes:
        /// AllChannels, InstrumentChannels, or a bare ChannelData. GetReason always returns one of
        /// the three handled members, so obj stays null only if the single-channel lookup returns
        /// null. The filter must not be null, since GetReason is called on it directly.
        /// </summary>
        public object GetInstrumentChannel(FxAPI.InstrumentChannelInfo filter)
        {
            object obj = null;

            switch (filter.GetReason())
            {
                case InstrumentChannelInfo.ReasonE.AllInstrumentsAllChannels:
                    {
                        obj = new FxAPI.AllChannels()
                        {
                            Data = GetAllChannels()
                        };
                    }
                    break;
                case InstrumentChannelInfo.ReasonE.OneInstrumentAllChannels:
                    {
                        obj = new FxAPI.InstrumentChannels()
                        {
                            Data = GetInstrumentChannels(filter.ModelKey, filter.SN)
                        };
                    }
                    break;
                case InstrumentChannelInfo.ReasonE.OneInstrumentOneChannel:
                    {
                        obj = GetInstrumentChannel(filter.ModelKey, filter.SN, filter.ChannelKey);
                    }
                    break;
            }

            return obj;
        }

        public FxAPI.Result SetInstrumentChannelValue(string modelKey, string sn, string channelKey, Double value)
        {

            string message = "";
            // The controller signals success through its return value and may fill message by
            // reference. The message starts empty so that an untouched value can be detected
            // below.
            bool ok = Controller.Instance.SetInstrumentChannelValue(modelKey, sn, channelKey, value, ref message);

            if (!ok)
            {
                // If the controller gives no text, the reply asks the caller to check ChannelKey.
                // A non-empty controller message is passed through unchanged.
                return new FxAPI.Result() { State = FxAPI.Result.StateE.Error, Message = (string.IsNullOrEmpty(message))? "Please check 'ChannelKey'" : message };
            }

            // Success carries no message, so its ToString prints only "Success".
            return new FxAPI.Result() { State = FxAPI.Result.StateE.Success, };
        }
    }
}
