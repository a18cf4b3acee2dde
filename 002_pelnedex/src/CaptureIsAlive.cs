namespace pelnedex
{
    using Newtonsoft.Json;

    /// <summary>
    /// Keep-alive check from the server; the agent serialises this same object back as its reply,
    /// so received fields are echoed unchanged.
    /// </summary>
    class CaptureIsAlive
    {
        /* tipo del mensaje enviado hacia el cliente (agente)
         * - "captureIsAlive"
         */
        [JsonProperty("_type")]
        public string _type { get; set; }

        /* id único de mensaje emitido */
        [JsonProperty("messageId")]
        public long? messageId { get; set; }
    }
}
