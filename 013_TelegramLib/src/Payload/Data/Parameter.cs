/*
 * Describes one device parameter: the device it belongs to, its key, its code text, whether it is
 * read or written, and the access level it needs. The constructor fills every property, and all of
 * them stay settable afterwards.
 */
using System;

namespace TelegramLib.Payload.Data
{
    public class Parameter
    {
        public enum KeyE
        {
            /// <summary>
            /// Unknown is 0, so a default or uninitialised KeyE reads as Unknown.
            /// </summary>
            Unknown = 0,
            SerialNumber,
            Id,
            Dewpoint,
            Frostpoint
        }

        public KeyE Key { get; set; }

        public enum DeviceE
        {
            Unknown = 0,
            Shared,
            DPM473,
            DPM573,
            DPM973,
            G1,
            T12
        }

        public DeviceE Device { get; set; }

        public String Code { get; set; }

        public enum ModeE
        {
            Unknown = 0,
            Read,
            Write,
            ReadWrite
        }

        public ModeE Mode { get; set; }

        public enum AccessE
        {
            Unknown = 0,
            Debug,
            Development,
            AdvancedUser,
            NormalUser
        }

        public AccessE Access { get; set; }

        /// <summary>
        /// Mode defaults to Read and Access defaults to NormalUser when a caller passes only
        /// device, key and code.
        /// </summary>
        public Parameter(DeviceE device, KeyE param, String code, ModeE mode = ModeE.Read, AccessE access = AccessE.NormalUser) 
        {
            this.Device = device;
            this.Key = param;
            this.Code = code;            
            this.Mode = mode;            
            this.Access = access;
        }


    }
}
