/*
 * A list of Parameter with LINQ lookups. The static Filter overloads select by device or by mode
 * and are lazy, so they run only when enumerated. The GetParameter overloads find a match by key
 * or by device plus code, returning the first match or null when none is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelegramLib.Payload.Data
{
    public class Parameters : List<Parameter>
    {
        public static IEnumerable<Parameter> Filter(IEnumerable<Parameter> parameters, Parameter.DeviceE device)
        {
            return
                from p in parameters
                where p.Device == device
                select p;
        }

        public static IEnumerable<Parameter> Filter(IEnumerable<Parameter> parameters, Parameter.ModeE mode)
        {
            return
                from p in parameters
                where p.Mode == mode
                select p;
        }



        public static Parameter GetParameter(IEnumerable<Parameter> parameters, Parameter.KeyE param)
        {
            return
                (from p in parameters
                 where p.Key == param
                 select p).FirstOrDefault();
        }

        public static Parameter GetParameter(IEnumerable<Parameter> parameters, Parameter.DeviceE device, String code)
        {
            // Cuts the code at '?' and then at '=', so "ABC?x", "ABC=5" and "ABC?x=1" all reduce
            // to "ABC".
            String codeCleaned = code.Contains('?') ? code.Split('?')[0] : code;
            codeCleaned = codeCleaned.Contains('=') ? codeCleaned.Split('=')[0] : codeCleaned;

            // Searches only this device's parameters and needs an exact match of the cleaned code
            // with the stored Code.
            return
                (from p in Filter(parameters, device)
                 where p.Code.CompareTo(codeCleaned) == 0
                 select p).FirstOrDefault();
        }

        /// <summary>
        /// Same key lookup as the static overload, applied to this list itself.
        /// </summary>
        public Parameter GetParameter(Parameter.KeyE param)
        {
            return
                (from p in this
                 where p.Key == param
                 select p).FirstOrDefault();
        }
    }
}
