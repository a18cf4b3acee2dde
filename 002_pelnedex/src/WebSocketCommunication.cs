namespace pelnedex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Newtonsoft.Json;

    using pelnedex;

    /// <summary>
    /// Connection state; its numeric values are what Open returns and what state stores.
    /// </summary>
    public enum webSocketState
    {
        Closed = 0,
        Opened = 1,
        Error = 2
    }

    public class Communication
    {
        private WebSocketClient wsc;

        /*
        *number of entries to retry
        *the number means the number of messages add to next messages
        */
        private const int NUMBER_ENTRIES_RETRY = 10;

        /// <summary>
        /// Maps a column index to its channel; the key order fixes the order of the readings list.
        /// </summary>
        private Dictionary<short, ChannelConfiguration> confChannel;

        /// <summary>
        /// Identifier of the session
        /// </summary>
        private Int64 _sessionId
        {
            get;
        }

        /// <summary>
        /// Organization Identifier
        /// </summary>
        private Int64 _organizationId
        {
            get;
        }

        /// <summary>
        /// Agent Identifier
        /// </summary>
        private Int64 _agentId
        {
            get;
        }

        /// <summary>
        /// Agent Password
        /// </summary>
        private string _password
        {
            get;
        }

        /// <summary>
        /// List of URLs to connect to WS
        /// </summary>
        private List<string> _urlList
        {
            get;
        }

        /// <summary>
        /// The interval to read data
        /// can be change by an action from the server
        /// </summary>
        public int intervalInSeconds { get; set; }

        /// <summary>
        /// This member enable the send data
        /// Initialize by a server action INIT, STOP, RESET
        /// </summary>
        public bool sendEnable { get; set; }

        /// <summary>
        /// The state of session with WebSocket 0=close,1=open,2=error
        /// </summary>
        public int state { get; set; }

        /// <summary>
        /// Messages already sends and waiting to receive the acknowledge
        /// </summary>
        private SortedDictionary<Int64, DataPetition> mapDataPetition { get; set; }

        /// <summary>
        /// The number of acknowledge messages
        /// Value to send with the message
        /// </summary>
        private Int64 messageId { get; set; }

        /// <summary>
        /// The identifier of session CaptureSecuence
        /// Value to send with the message
        /// </summary>
        private Int64 sessionId { get; set; }

        /// <summary>
        /// Contructor, Initialize the agent parameters
        /// </summary>
        /// <param name="agentId"></param>
        /// <param name="password"></param>
        /// <param name="organizationId"></param>
        public Communication(Int64 agentId, string password, Int64 organizationId, string url)
        {
            this.sendEnable = false;
            this.messageId = 0;

            this._agentId = agentId;
            this._password = password;
            this._organizationId = organizationId;
            // This property is set only here; the session value that is sent comes from sessionId,
            // which session notifications update.
            this._sessionId = 1;

            this._urlList = new List<string>();
            this._urlList.Add(url);

            if (this.wsc == null)
            {
                wsc = new WebSocketClient();
            }

            this.mapDataPetition = new SortedDictionary<Int64, DataPetition>();
        }

        /// <summary>
        /// This method initialize the communication
        /// send AuthenticatePetition
        /// 
        /// return webSocketState { Closed = 0, Opened = 1, Error = 2 ... }
        /// </summary>
        public int Open()
        {
            // First, Need connect to server and send the Authenticate Message

            // Check there are no messages
            if (messageId == 0)
            {
                // Gives authentication the id 1 on the first open; on later opens the current
                // counter is reused.
                messageId = messageId + 1;
            }

            // Try to Open in all url list
            if (wsc != null)
            {
                // Tries each URL in turn and stops at the first that reports Opened after Connect
                // returns.
                foreach (string url in this._urlList)
                {
                    this.wsc.start(url);

                    // Check open process
                    foreach (string r in this.wsc.Result)
                    {
                        Log.addLogDataPendingList(String.Format("WebSocketCommunication. Open. SerializeObject: {0}", r));
                    }

                    // WebSocket Open
                    if (this.wsc.state == (int)webSocketState.Opened)
                    {
                        // The state is copied only after authentication, because Send checks
                        // wsc.state and not this.state. A login the server refuses (its reply to
                        // the authentication is an errorResponse) reports Error.
                        this.SendAuthentication();

                        this.state = this.wsc.serverMessage._type == "errorResponse" ? (int)webSocketState.Error : wsc.state;

                        return this.state;
                    }
                }

            }

            return (int)webSocketState.Closed;
        }

        private void SendAuthentication()
        {
            AuthenticatePetition auth = new AuthenticatePetition();
            auth.agentId = this._agentId;
            auth.organizationId = this._organizationId;
            auth.messageId = messageId;
            auth.password = this._password;

            // Send no need retry this message
            // if not receive an acknowlegde, need to reopen websocket and send new authenticate message
            this.Send(auth);
        }

        public void processPendingActions()
        {
            // All three are evaluated and none is short-circuited, so every kind of pending
            // message gets handled.
            bool isSession = this.processSessions();
            bool isAction = this.processActions();
            bool isCaptureIsAlive = this.processCaptureIsAlive();

            // refresh actions only if there are messages to process
            if (isSession || isAction || isCaptureIsAlive)
            {
                // show action process traces
                foreach (string r in this.wsc.Result)
                {
                    Log.addLogDataPendingList(String.Format("WebSocketCommunication. processPendingActions: {0}", r));
                }
                // Inbound lists are cleared only after processing, so notifications that arrive
                // between processing and clearing are lost.
                this.wsc.clearActionList();
            }
        }

        public void SetChannelConfiguration(List<ChannelConfiguration> channelConfigurations)
        {
            // The dictionary was just created, so the count check always passes; a duplicate
            // Column throws ArgumentException.
            this.confChannel = new Dictionary<short, ChannelConfiguration>();
            if (confChannel.Count == 0)
            {
                foreach (ChannelConfiguration ch in channelConfigurations)
                {
                    this.confChannel.Add(ch.Column, ch);
                }
            }
        }

        public async Task SendData(Int64 readingDate, List<ValueChannel> valueChannels)
        {
            // Sort by column number
            List<double> readingList = new List<double>();
            // Keys are visited in ascending order, and each Insert at the key position assumes
            // columns run 0,1,2 with no gaps; a gap makes Insert throw.
            foreach (KeyValuePair<short, ChannelConfiguration> confCh in (from i in this.confChannel orderby i.Key ascending select i))
            {
                bool channelFound = false;

                string conf = confCh.Value.Name;

                short columnIndex = confCh.Key;

                foreach (ValueChannel valueChannel in valueChannels)
                {
                    if (conf == valueChannel.Name)
                    {
                        readingList.Insert(columnIndex, valueChannel.Value);
                        channelFound = true;
                        break;
                    }
                }

                if (!channelFound)
                {
                    // A configured channel with no reading still takes its column as NaN, so
                    // positions stay aligned.
                    readingList.Insert(columnIndex, Double.NaN);
                }
            }

            await this.SendData(readingDate, readingList);
        }

        public async Task SendData(Int64 readingDate, List<double> readingList)
        {

            // first: Process all pending actions from server
            this.processPendingActions();

            // flag to enable send
            if (this.sendEnable)
            {
                try
                {
                    // Update message Id
                    this.messageId = this.messageId + 1;

                    // Create Petition
                    DataPetition p = new DataPetition();
                    p.messageId = this.messageId;
                    p.sessionId = this.sessionId;
                    // The session message number is the same as messageId, which is why session
                    // and RESET notifications change the shared counter.
                    p.sessionMessageNum = this.messageId;
                    p.readingDate = readingDate;

                    p.readings = readingList;

                    // Save petition
                    mapDataPetition[this.messageId] = p;
                    Log.addLogDataPendingList(String.Format("WebSocketCommunication. mapDataPetition.Add messageId {0}", this.messageId));

                    // send
                    if (this.state == (int)webSocketState.Opened)
                    {
                        Log.addLogDataPendingList(String.Format("WebSocketCommunication. SendData. Send messageId {0}", this.messageId));
                        this.Send(p);
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            else
            {
                Log.addLogDataPendingList("WebSocketCommunication. SendData. SendEnable=false");
            }
        }

        public async Task RetrySendData()
        {
            // Iterates a copy because Send removes acknowledged entries from the live map.
            SortedDictionary<Int64, DataPetition> tempMapDataPetition = new SortedDictionary<Int64, DataPetition>(this.mapDataPetition);

            try
            {
                // Only the ten newest pending ids are retried; older ones stay in the map and
                // never get resent.
                foreach (KeyValuePair<Int64, DataPetition> item in (from c in tempMapDataPetition orderby c.Key descending select c).Take(NUMBER_ENTRIES_RETRY))
                {
                    // The newest id was just sent by SendData and may still be waiting for its
                    // reply, so it is skipped.
                    if (item.Key != this.messageId)
                    {
                        Log.addLogDataPendingList(String.Format("WebSocketCommunication. RetrySendData. Trying to send messageId {0}", item.Key));
                        DataPetition data = item.Value;
                        this.Send(data);
                    }
                    else
                    {
                        Log.addLogDataPendingList(String.Format("WebSocketCommunication. RetrySendData. Waiting ...... messageId {0}", item.Key));
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Auxiliary method to send to WS an object
        /// </summary>
        /// <param name="data"></param>
        private void Send(object data)
        {
            try
            {
                string serialized = JsonConvert.SerializeObject(data);
                // A closed connection makes this a silent no-op; the data stays pending.
                if (this.wsc != null)
                {
                    if (this.wsc.state == (int)webSocketState.Opened)
                    {
                        this.wsc.send(serialized);

                        foreach (string r in this.wsc.Result)
                        {
                            Log.addLogDataPendingList(String.Format("WebSocketCommunication. Send. SerializeObject: {0}", r));
                        }
                        this.state = this.wsc.state;

                        // Remove Petition
                        if (this.wsc.serverMessage._type == "okResponse")
                        {
                            // Removes by the id the server returns; a late reply to another
                            // message can remove a different petition.
                            this.mapDataPetition.Remove(this.wsc.serverMessage.messageId);
                        }
                        else if ((this.wsc.serverMessage._type == "errorResponse") && this.wsc.serverMessage.message.Contains("Duplicated Message"))
                        {
                            this.mapDataPetition.Remove(this.wsc.serverMessage.messageId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.addLogDataPendingList(String.Format("WebSocketCommunication. Send. Error Message: {0}", e.Message));
                throw e;
            }
        }

        private bool processSessions()
        {
            bool isSession = false;
            if (this.wsc != null)
            {
                if (this.wsc.sessionMessage != null)
                {
                    foreach (SessionNotification sess in this.wsc.sessionMessage)
                    {
                        // Several notifications are applied in order, so the last one wins.
                        this.sessionId = sess.sessionId;

                        // units in second
                        this.intervalInSeconds = sess.capturePeriod;
                        // Renumbers the counter, so the next data message uses this value plus
                        // one.
                        this.messageId = sess.sessionMessageNum;

                        isSession = true;
                    }
                }
            }

            return isSession;
        }

        private bool processCaptureIsAlive()
        {
            bool isAlive = false;
            if (this.wsc != null)
            {
                if (this.wsc.isAliveMessage != null)
                {
                    if (this.wsc.isAliveMessage._type != null)
                    {
                        // After clearActionList, _type is null, so a keep-alive is answered only
                        // once.
                        if (this.wsc.isAliveMessage._type.Contains("captureIsAlive"))
                        {
                            // Reply the message
                            string serialized = JsonConvert.SerializeObject(this.wsc.isAliveMessage);
                            Log.addLogDataPendingList(String.Format("WebSocketCommunication. isAlive: Send {0}", serialized));

                            // Reply
                            this.wsc.send(serialized);
                            isAlive = true;
                        }
                    }
                }
            }

            return isAlive;
        }

        private bool processActions()
        {
            bool isAction = false;
            if (this.wsc != null)
            {
                if (this.wsc.state == (int)webSocketState.Opened)
                {
                    if (this.wsc.actionMessage != null)
                    {
                        foreach (Notification actionMessage in this.wsc.actionMessage)
                        {
                            if (actionMessage.actionId != null)
                            {
                                // Only the last action's result is kept, so an unknown actionId
                                // after a valid one returns false.
                                isAction = this.systemActions(actionMessage);
                                foreach (string r in this.wsc.Result)
                                {
                                    Log.addLogDataPendingList(String.Format("WebSocketCommunication. Send. SerializeObject: {0}", r));
                                }
                            }
                        }
                    }
                }
            }

            return isAction;
        }

        /// <summary>
        /// System actions send from server
        /// </summary>
        /// <param name="dataPetitionAction">object recived from server</param>
        /// <returns></returns>
        internal bool systemActions(Notification dataPetitionAction)
        {
            bool complete = false;
            if (dataPetitionAction.actionId == "INIT")
            {
                this.sendEnable = true;
                complete = true;
                Log.addLogDataPendingList(String.Format("WebSocketCommunication. systemActions: Execute {0}", dataPetitionAction.actionId));
            }
            else if (dataPetitionAction.actionId == "STOP")
            {
                this.sendEnable = false;
                complete = true;
                Log.addLogDataPendingList(String.Format("WebSocketCommunication. systemActions: Execute {0}", dataPetitionAction.actionId));
            }
            else if (dataPetitionAction.actionId == "RESET")
            {
                // The next data message then gets id 1; this can collide with ids still pending.
                this.messageId = (Int64)0;
                complete = true;
                Log.addLogDataPendingList(String.Format("WebSocketCommunication. systemActions: Execute {0}", dataPetitionAction.actionId));
            }

            return complete;
        }

        public void Close()
        {
            // Close WebSocket
            if (this.wsc != null)
            {
                this.wsc.close();
                foreach (string r in this.wsc.Result)
                {
                    Log.addLogDataPendingList(String.Format("WebSocketCommunication. Close. SerializeObject: {0}", r));
                }
                // close sets ws to null without setting state, and the closing event may not have
                // arrived yet.
                this.state = this.wsc.state;
            }
        }
    }
}
