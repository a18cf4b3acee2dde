namespace pelnedex
{
    using Newtonsoft.Json;

    /// <summary>
    /// Starts or changes a capture session; it overrides sessionId, the capture period in seconds
    /// and the message counter.
    /// </summary>
    class SessionNotification
    {
        /* tipo del mensaje enviado desde el servidor (backend)
        * - "captureSessionNotification"
        */
        [JsonProperty("_type")]
        public string _type { get; set; }

        /* id único de mensaje emitido */
        [JsonProperty("messageId")]
        public long? messageId { get; set; }

        /* id único de captura para la sesión*/
        [JsonProperty("sessionId")]
        public int sessionId { get; set; }

        /* periodo de captura */
        [JsonProperty("capturePeriod")]
        public int capturePeriod { get; set; }

        /* número de mensaje de la secuencia de mensajes de la session*/
        [JsonProperty("sessionMessageNum")]
        public long sessionMessageNum { get; set; }
    }
}
