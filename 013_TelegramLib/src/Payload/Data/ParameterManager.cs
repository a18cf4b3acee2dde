/*
 * Holds one process-wide Parameters list, created in the static constructor and reached through
 * Instance. AddParameter builds a Parameter from its arguments and appends it. Lookups run against
 * ParameterList, using the helpers in Parameters.
 */
using System;

namespace TelegramLib.Payload.Data
{
    /// <summary>
    /// Singleton instance to manage the target parameters
    /// </summary>
    public sealed class ParameterManager
    {

        static ParameterManager()
        {
            instance = new ParameterManager();
        }

        /// <summary>
        /// The setter is private, so callers can change the list's contents but cannot swap in
        /// another list.
        /// </summary>
        public Parameters ParameterList { get; private set; } = new Parameters();        

        private ParameterManager() 
        {
        }
        
        private static readonly ParameterManager instance;

        public static ParameterManager Instance
        {
            get 
            {
                return instance;
            }
        }

        public void AddParameter(Parameter.DeviceE device, Parameter.KeyE parameter, String code, Parameter.ModeE mode = Parameter.ModeE.Read, Parameter.AccessE access = Parameter.AccessE.NormalUser) 
        {
            // There is no duplicate check, so adding a key twice keeps both entries and key
            // lookups return the earlier one.
            ParameterList.Add(new Parameter(device, parameter, code, mode, access));
        }
            
    }
}
