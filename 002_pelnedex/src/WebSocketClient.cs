/*
 * Wraps a WebSocketSharp connection for Communication. start opens the socket and wires four event
 * handlers. The handlers update the connection state and append trace strings to Result. They also
 * sort incoming JSON by its type text into alive, session, action and server-reply slots that
 * Communication polls. send clears the trace and the last reply, transmits, then spins until any
 * trace line appears or about five seconds pass.
 */
namespace pelnedex
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    using WebSocketSharp;

    using Newtonsoft.Json;

    class WebSocketClient
    {
        /// <summary>
        /// Null before start and after close.
        /// </summary>
        private WebSocket ws = null;
        // The receive thread adds to the trace and the message lists while Communication reads
        // them: a BlockingCollection (a ConcurrentQueue underneath) is enumerated as a snapshot.
        private BlockingCollection<string> result = null;

        public BlockingCollection<string> Result
        {
            get { return result; }
        }

        internal DataPetitionResponse serverMessage { get; set; }

        internal BlockingCollection<Notification> actionMessage { get; set; }

        internal BlockingCollection<SessionNotification> sessionMessage { get; set; }

        internal CaptureIsAlive isAliveMessage { get; set; }

        /// <summary>
        /// Holds a webSocketState value as an int; only the event handlers change it.
        /// </summary>
        public int state = (int)webSocketState.Closed;

        public void start(string wss)
        {
            // Initialize
            result = new BlockingCollection<string>();
            // start replaces every collection, so nothing queued from an earlier connection
            // survives a restart.
            actionMessage = new BlockingCollection<Notification>();
            sessionMessage = new BlockingCollection<SessionNotification>();
            isAliveMessage = new CaptureIsAlive();

            // Create and Open new websocket
            ws = new WebSocket(wss);
            ws.OnOpen += WebSocketClient_Opened;
            ws.OnMessage += WebSocketClient_MessageReceived;
            ws.OnError += WebSocketClient_Error;
            ws.OnClose += WebSocketClient_Closed;
            // Communication reads state and Result right after start returns, so it depends on
            // Connect having raised OnOpen or OnError by then.
            ws.Connect();
        }

        private void WebSocketClient_Opened(object sender, EventArgs e)
        {
            // State 1 = open
            state = (int)webSocketState.Opened;
            result.Add("WebSocket Open");
        }

        private void WebSocketClient_Closed(object sender, WebSocketSharp.CloseEventArgs e)
        {
            state = (int)webSocketState.Closed;
            result.Add("WebSocketServer Close");
        }

        private void WebSocketClient_MessageReceived(object sender, MessageEventArgs e)
        {
            // Routing uses substring tests on the raw JSON, so a message containing one of these
            // words in any field takes that branch. Only messages matching none of them are parsed
            // as a server reply.
            if (e.Data.Contains("captureIsAlive"))
            {
                // Only the latest ping is kept; each one overwrites the previous.
                isAliveMessage = JsonConvert.DeserializeObject<CaptureIsAlive>(e.Data);
                result.Add("WebSocketServer CaptureIsAlive. IsAlive Message: " + e.Data);
            }
            else if (e.Data.Contains("captureSessionNotification"))
            {
                SessionNotification obj = new SessionNotification();
                obj = JsonConvert.DeserializeObject<SessionNotification>(e.Data);
                result.Add("WebSocketServer CaptureSessionNotification. Session Received Message: " + e.Data);
                // SessionNotification does not override Equals, so Contains compares references
                // and a freshly deserialized object is always added.
                if (!sessionMessage.Contains(obj))
                {
                    sessionMessage.Add(obj);
                    result.Add("WebSocketServer CaptureSessionNotification. Session Added Message: " + e.Data);
                }
            }
            else if (e.Data.Contains("captureNotification"))
            {
                Notification obj = new Notification();
                obj = JsonConvert.DeserializeObject<Notification>(e.Data);

                result.Add("WebSocketServer CaptureNotification. Action Received Message: " + e.Data);
                if (!actionMessage.Contains(obj))
                {
                    actionMessage.Add(obj);
                    result.Add("WebSocketServer CaptureNotification. Action Added Message: " + e.Data);
                }

            }
            else
            {
                try
                {
                    // Any other message is taken as the reply to the most recent send and replaces
                    // the previous one.
                    serverMessage = JsonConvert.DeserializeObject<DataPetitionResponse>(e.Data);
                    result.Add("WebSocketServer Message: " + e.Data);
                }
                catch (Exception ex)
                {
                    result.Add("WebSocketServer Message Received Error: " + ex.Data);
                }
            }
        }

        private void WebSocketClient_Error(object sender, ErrorEventArgs e)
        {
            // Any state other than Opened makes Communication skip sending and action processing.
            state = (int)webSocketState.Error;
            result.Add("WebSocketServer Error: " + e.Message);
        }

        public void close()
        {
            // The fresh list receives whatever the Closed handler adds, and Communication.Close
            // then logs it.
            result = new BlockingCollection<string>();
            if (ws != null)
            {
                ws.Close();
                ws = null;
            }
        }

        public void clearActionList()
        {
            // serverMessage and state are left as they are; only queued notifications and traces
            // are dropped.
            result = new BlockingCollection<string>();
            actionMessage = new BlockingCollection<Notification>();
            sessionMessage = new BlockingCollection<SessionNotification>();
            isAliveMessage = new CaptureIsAlive();
        }

        private void clearList()
        {
            result = new BlockingCollection<string>();
            // An empty reply has a null _type. A send that gets no reply within the wait therefore
            // leaves no stale answer from an earlier send.
            serverMessage = new DataPetitionResponse();
        }

        public void send(string message)
        {
            // Clearing first means the wait below ends only on traces produced after this send.
            clearList();

            ws.Send(message);

            // 5 seconds wait
            DateTime sentAt = DateTime.Now;
            int timeoutInSeconds = 5;

            // The loop busy-waits and stops on the first trace line of any kind, such as a ping,
            // not only the reply. For example, a reply at 1.2 s ends it. With nothing received,
            // elapsed Seconds reaches 5 and send returns with serverMessage still empty.
            while (DateTime.Now.Subtract(sentAt).Seconds < timeoutInSeconds)
            {
                // Wait until recieve a message or 5 seconds timeout.
                // round-trip time check --> 5 seconds
                if (result.Count > 0)
                    break;
            }
        }
    }
}
