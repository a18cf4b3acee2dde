/*
 * Finds adapter devices through the D2XX item list, opens each with fixed line settings, reads a
 * sensor serial number and caches the configured profile and the device's USB serial under that
 * sensor serial. The two static dictionaries are filled only by FindSensors, so GetSensor and
 * GetSerNum return null for a serial no scan has found. Every sensor serial read is returned,
 * while the caches keep their first entry for a repeated serial.
 */
using zaldaVia;
using EldeTra.DataView;
using AlsaRel;
using System;
using System.Collections.Generic;

namespace EldeTra.Core.Scanning.ThirdParty.quaneNex
{
    class QuaneNexScan
    {
        public const int COM_Baudrate = 38400;
        public const int COM_StdNovaxAddress = 125;

        private static Dictionary<String, quaneNexProfile> _adapters { get; set; } = new Dictionary<String, quaneNexProfile>();
        private static Dictionary<String, String> _sernum { get; set; } = new Dictionary<String, String>();

        public static quaneNexProfile GetSensor(String serial)
        {
            if (_adapters.ContainsKey(serial))
            {
                return _adapters[serial];
            }
            return null;
        }

        public static String GetSerNum(String serial)
        {
            if (_sernum.ContainsKey(serial))
            {
                return _sernum[serial];
            }
            return null;
        }

        public static List<String> FindSensors(System.Action<Int32> progressAction)
        {
            List<String> res = new List<string>();
            List<Wrp.UsbItem> items;
            // The items out value is not used below; only the returned list is walked.
            var usbs = Wrp.D2XX_GetItemsList("USB-NBUS Converter", String.Empty, out items, null);
            var progress = 0;
            foreach (var usb in usbs)
            {
                progress++;
                var adapter = new quaneNexProfile();

                adapter.BaudRate = COM_Baudrate;
                adapter.TwoStopBit = true;
                adapter.NovaxB = true;
                adapter.NovaxBAddress = COM_StdNovaxAddress;
                int handle = 0;
                var openres = adapter.OpenComD2XXNormal(ref handle, usb.Sernum);
                // Adapters that fail to open add no serial but still count toward progress.
                if (openres.IsOk)
                {
                    String sernum;
                    adapter.GetSensSnr(out sernum);
                    res.Add(sernum);
                    // Closed right after reading, so the cached profile keeps its settings without
                    // holding the port open.
                    adapter.CloseCom();
                    // A serial seen again keeps its first adapter and USB serial, while res still
                    // lists it again.
                    if (!_adapters.ContainsKey(sernum))
                    {
                        _adapters.Add(sernum, adapter);
                    }
                    if (!_sernum.ContainsKey(sernum))
                    {
                        _sernum.Add(sernum, usb.Sernum);
                    }
                }
                progressAction(usbs.Count / progress);
            }
            return res;
        }
    }
}
