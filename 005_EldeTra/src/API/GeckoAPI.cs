/*
 * Serves FxAPI over HTTP as a ServiceStack service. ServiceStack matches an incoming route to one
 * of the nested request DTOs and calls the Any overload that takes that type. That overload
 * creates a fresh FxAPI and returns an object that ServiceStack serializes. Route placeholders
 * fill request properties from path segments. The channel get and set requests therefore inherit
 * ModelKey, SN and ChannelKey from InstrumentChannelInfo and reuse its GetReason filter. The
 * static import lets the nested DTOs name FxAPI's classes without qualification.
 */
using EldeTra.Core;
using System;
using System.Collections.Generic;
using static EldeTra.API.FxAPI;

namespace EldeTra.API
{
    public class GeckoAPI : ServiceStack.Service
    {
        /// <summary>
        /// An Any method in ServiceStack accepts every HTTP verb, but each route attribute below
        /// registers only GET.
        /// </summary>
        public object Any(Application.Info.GetRequest request)
        {
            FxAPI fxAPI = new FxAPI();

            return new Application.Info.GetResponse() { Name = fxAPI.GetAppName() };
        }

        public object Any(Instrument.Connected.GetRequest request)
        {
            FxAPI fxAPI = new FxAPI();

            return new Instrument.Connected.GetResponse() {  Instruments = fxAPI.GetConnectedInstruments() };
        }

        /// <summary>
        /// Mirrors FxAPI.GetInstrumentChannel(filter) but returns the response subclasses declared
        /// here; the request object is itself the filter. The /instrument/all/channel/all routes
        /// bind no ModelKey or SN, so GetReason gives AllInstrumentsAllChannels.
        /// </summary>
        public object Any(Instrument.Channel.GetRequest request)
        {
            FxAPI fxAPI = new FxAPI();

            object obj = null;

            switch (request.GetReason())
            {
                case InstrumentChannelInfo.ReasonE.AllInstrumentsAllChannels:
                    {
                        obj = new Instrument.Channel.GetAllChannelsResponse()
                        {
                            Data = fxAPI.GetAllChannels()
                        };
                    }
                    break;
                case InstrumentChannelInfo.ReasonE.OneInstrumentAllChannels:
                    {
                        obj = new Instrument.Channel.GetInstrumentChannelsResponse()
                        {
                            Data = fxAPI.GetInstrumentChannels(request.ModelKey, request.SN)
                        };
                    }

                    break;
                case InstrumentChannelInfo.ReasonE.OneInstrumentOneChannel:
                    {
                        // A single channel is returned as the ChannelData object itself, without a
                        // response wrapper.
                        obj = fxAPI.GetInstrumentChannel(request.ModelKey, request.SN, request.ChannelKey);
                    }
                    break;
            }

            return obj;
        }

        /// <summary>
        /// The write goes through a GET route. Value is bound from the last path segment as a
        /// Double, and FxAPI's Result becomes the response body.
        /// </summary>
        public object Any(Instrument.Channel.SetRequest request)
        {
            FxAPI fxAPI = new FxAPI();
            return fxAPI.SetInstrumentChannelValue(request.ModelKey, request.SN, request.ChannelKey, request.Value);
        }

        public class Application
        {
            public class Info
            {
                /// <summary>
                /// Both paths, with and without the trailing /get, bind to the same empty request.
                /// </summary>
                [ServiceStack.Route("/application/info", "GET")]
                [ServiceStack.Route("/application/info/get", "GET")]
                public class GetRequest
                {
                }

                public class GetResponse
                {
                    public string Name { get; set; }
                }
            }
        }

        public class Instrument
        {
            public class Connected
            {
                [ServiceStack.Route("/instrument/all/connected", "GET")]
                [ServiceStack.Route("/instrument/all/connected/get", "GET")]
                public class GetRequest
                { }

                public class GetResponse
                {
                    public List<InstrumentInfo> Instruments { get; set; }
                }
            }

            public class Channel
            {
                /// <summary>
                /// Six routes share one request type. The placeholders a route contains decide
                /// which of ModelKey, SN and ChannelKey are set, and so what GetReason returns.
                /// </summary>
                [ServiceStack.Route("/instrument/all/channel/all", "GET")]
                [ServiceStack.Route("/instrument/all/channel/all/get", "GET")]
                [ServiceStack.Route("/instrument/{ModelKey}/{SN}/channel/all", "GET")]
                [ServiceStack.Route("/instrument/{ModelKey}/{SN}/channel/all/get", "GET")]
                [ServiceStack.Route("/instrument/{ModelKey}/{SN}/channel/{ChannelKey}", "GET")]
                [ServiceStack.Route("/instrument/{ModelKey}/{SN}/channel/{ChannelKey}/get", "GET")]
                public class GetRequest : InstrumentChannelInfo
                {
                }

                public class GetAllChannelsResponse : AllChannels
                {
                }

                public class GetInstrumentChannelsResponse : InstrumentChannels
                {
                }

                public class GetInstrumentChannelResponse : InstrumentChannelInfo
                {
                }

                /// <summary>
                /// This single route needs all four placeholders. ModelKey, SN and ChannelKey come
                /// from InstrumentChannelInfo, and only Value is declared here.
                /// </summary>
                [ServiceStack.Route("/instrument/{ModelKey}/{SN}/channel/{ChannelKey}/set/{Value}", "GET")]
                public class SetRequest : InstrumentChannelInfo
                {
                    public Double Value { get; set; }
                }

                public class SetInstrumentChannelResponse : Result
                {
                }
            }
        }
    }
}
