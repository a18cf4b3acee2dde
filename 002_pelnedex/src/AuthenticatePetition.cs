namespace pelnedex
{
    // User instanciate this object
    // send this obj to serialize and send to server
    class AuthenticatePetition
    {
        // organization id provider send in reg.
        public long organizationId { get; set; }

        // agent id provider send in reg.
        public long agentId { get; set; }

        // The the number of message to send
        public long messageId { get; set; }

        // agent password provider send in reg.
        public string password { get; set; }

        // fixed by protocol
        public string _type = "agentAuthenticatePetition";

        // constructor
        public AuthenticatePetition(long organization, long agent, long message, string psw)
        {
            // Sets all four fields; the protocol type comes from the _type field initialiser, so
            // every instance serialises with the same type.
            this.organizationId = organization;
            this.agentId = agent;
            this.password = psw;
            this.messageId = message;
        }

        // constructor
        public AuthenticatePetition()
        {
        }
    }
}
