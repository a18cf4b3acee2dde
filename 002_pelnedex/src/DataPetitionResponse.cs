namespace pelnedex
{
    using Newtonsoft.Json;

    /// <summary>
    /// Server reply to the last sent message; the messageId decides which pending petition gets
    /// removed.
    /// </summary>
    class DataPetitionResponse
    {
        /* tipo de la respuesta enviada desde el servidor (backend)
        * - "okResponse"
        * - "errorResponse"
        */
        [JsonProperty("_type")]
        public string _type { get; set; }

        /* id del mensaje emitido */
        [JsonProperty("messageId")]
        public long messageId { get; set; }

        /* string con las condiciones del protocolo */
        [JsonProperty("message")]
        public string message { get; set; }
    }
}
