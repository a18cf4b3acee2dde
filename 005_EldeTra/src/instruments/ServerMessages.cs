 /*
  * Holds the fixed reply strings a server sends: the two acknowledgements and the disconnect
  * message.
  */
 namespace EldeTra.instruments
{
    public class ServerMessages
    {
        public const string AcknowledgeOk = "OK";
        public const string AcknowledgeCancel = "Cancel";
        public const string Disconnect = "Bye";
    }
}
