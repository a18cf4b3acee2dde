namespace pelnedex
{
    using Newtonsoft.Json;

    /// <summary>
    /// Server command to the agent; actionId drives sendEnable or the messageId reset in
    /// systemActions.
    /// </summary>
    class Notification
    {
        /* tipo del mensaje enviado desde el servidor (backend)
         * - "captureNotification"
         */
        [JsonProperty("_type")]
        public string _type { get; set; }

        /* id único de mensaje emitido */
        [JsonProperty("messageId")]
        public long? messageId { get; set; }

        /* acción para realizar desde el cliente (agente)
         * - "INIT"
         * - "STOP"
         * - "RESET"
         */
        [JsonProperty("actionId")]
        public string actionId { get; set; }
    }
}
