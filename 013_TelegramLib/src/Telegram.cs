using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TelegramLib
{
    /// <summary>
    /// One telegram: who talks to whom (Control) and what is said (Payload). On the line it is one
    /// JSON text without line breaks, ended by "\r\n".
    /// </summary>
    public class Telegram
    {
        [JsonProperty("control")]
        public ControlV0_1 Control { get; set; }

        [JsonProperty("payload")]
        public MessageV1 Payload { get; set; }

        /// <summary>
        /// The JSON text of the telegram; Formatting.None gives the single line the transport sends.
        /// </summary>
        public static string ToJson(Telegram telegram, Formatting formatting)
        {
            return JsonConvert.SerializeObject(telegram, formatting);
        }
    }

    /// <summary>
    /// Callback for the GUI when the telegramm are in looping, i.e. during file saves
    /// </summary>
    /// <param name="packageNr">The number of the packate currently sent</param>
    /// <param name="packagesTotal">Total number of package to be sent</param>
    /// <param name="packageSize">Size of a package</param>
    /// <param name="timeoutInMs">MAximum time of the operation in ms</param>
    /// <param name="message">Message to be displayed</param>
    /// <param name="telegram">The telegram</param>
    public delegate void CallbackLooping(int packageNr, int packagesTotal, int packageSize, int timeoutInMs, string message, Telegram telegram);

    /// <summary>
    /// Callback for the GUI to display the progress of a request
    /// </summary>
    /// <param name="minValue">Minimum value of the progress</param>
    /// <param name="maxValue">Maximum value of the progress</param>
    /// <param name="value">Current value of the progress</param>
    /// <param name="timeoutInMs">MAximum time of the operation in ms</param>
    /// <param name="message">Message to be displayed</param>
    /// <param name="telegram">The telegram</param>
    public delegate void CallbackProgress(int minValue, int maxValue, int value, int timeoutInMs, string message, Telegram telegram);

    /// <summary>
    /// Interface for telegram communication with the device
    /// </summary>
    public interface ITelegramCommunication
    {
        /// <summary>
        /// Aend a request to a device
        /// </summary>
        /// <param name="request">Telegram to be sent</param>
        /// <param name="eventCallback">Callback to the client during process</param>
        /// <param name="timeoutInMs">Maximum timeout for the activity</param>
        Telegram SendRequest(Telegram request, CallbackProgress eventCallback = null, int timeoutInMs = -1);

        /// <summary>
        /// Send a request to a device for upload/dowload activities
        /// </summary>
        /// <param name="request">Telegram to be sent</param>
        /// <param name="loopingCallback">Callback to the client to display progress during process</param>
        /// <param name="timeoutInMs">Maximum timeout for the activity</param>
        /// <param name="IsCancelled">Callback to check if the user has cancelled the foiegn process</param>
        bool SendRequestLooping(Telegram request, CallbackLooping loopingCallback = null, int timeoutInMs = -1, Func<bool> IsCancelled = null);

        /// <summary>
        /// Send request and received multiple async awnsers during a certain time
        /// </summary>
        /// <param name="request">Telegram to be sent</param>
        /// <param name="waitInMs">How long to collect responses</param>
        /// <param name="eventCallback">For the gui to display progress</param>
        /// <returns>The list of received responses</returns>
        List<Telegram> SendRequestMultipleResponses(Telegram request, int waitInMs, Action<Telegram> eventCallback = null);
    }
}
