namespace pelnedex
{
    using System.Collections.Generic;

    /// <summary>
    /// One timed set of channel readings; kept in the pending map by messageId until the server
    /// acknowledges it.
    /// </summary>
    class DataPetition
    {
        // The the number of message to send
        public long messageId { get; set; }

        // The identifier of session CaptureSecuence
        public long sessionId { get; set; }

        // The the number of message in session
        public long sessionMessageNum { get; set; }

        // Date of Capture values yyyyMMddhhmmss
        public long readingDate { get; set; }

        // List of values captures
        public List<double> readings { get; set; }

        // const of protocol
        public string _type = "captureSessionDataPetition";
    }
}
