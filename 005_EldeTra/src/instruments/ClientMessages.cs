 /*
  * Holds the fixed strings a client sends to connect and disconnect.
  */
 namespace EldeTra.instruments
{
    public class ClientMessages
    {
        public const string RequestConnect = "Hello";
        public const string Disconnect = "Bye";
    }
}
