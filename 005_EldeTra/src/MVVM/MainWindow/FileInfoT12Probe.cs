/*
 * Exposes a probe file's last-change date, GUID, label, R0 and RTPW by loading a T12 probe from
 * Path on first access and caching it in _t12Probe. Every property reads through GetValue, which
 * calls Load when nothing is cached. A failed load leaves the field null, so the next access tries
 * to load again. Lookup errors come back from GetValue as null.
 */
using EldeTra.MVVM._Lib;
using static DRASATIX.WPF.Tools.File.FileHandling;
using System;
using NLog;

namespace EldeTra.MVVM.MainWindow
{
    public class FileInfoT12Probe : FileInfoBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private enum ParamE { LastModified, GUID, Label, R0, RTPW };
        private EldeTra.MVVM.T12.T12Probe _t12Probe = null;

        public DateTime LastModified
        {
            get
            {
                // MaxValue is the value when no date is available: GetValue returns it for an
                // unparseable date, and a null result makes the unboxing cast throw, which is
                // caught here.
                DateTime res = DateTime.MaxValue;
                try
                {
                    res = (DateTime)GetValue(ParamE.LastModified);
                }
                catch (Exception e)
                {
                    Logger.Error("LastModified exception: "+e.Message);
                }
                return res;
            }
        }
        public string GUID
        {
            get
            {
                return (string)GetValue(ParamE.GUID);
            }
        }

        public string Label
        {
            get
            {
                return (string) GetValue(ParamE.Label);
            }
        }

        public double R0
        {
            // If GetValue returns null, this unboxing cast throws NullReferenceException to the
            // caller.
            get
            {
                return (double)GetValue(ParamE.R0);
            }
        }

        public double RTPW
        {
            get
            {
                return (double)GetValue(ParamE.RTPW);
            }
        }

        /// <summary>
        /// Checking also performs the load and caches the probe, so a later Load or property read
        /// reuses it.
        /// </summary>
        public bool CanLoad()
        {
            if (_t12Probe == null && !String.IsNullOrEmpty(Path))
            {
                _t12Probe = _Lib.StaticHelper.LoadT12Probe(Path);
            }
            return _t12Probe != null;
        }

        /// <summary>
        /// Does nothing if a probe is already cached or Path is null or empty; a load that yields
        /// nothing is only logged.
        /// </summary>
        public void Load()
        {
            if (_t12Probe == null && !String.IsNullOrEmpty(Path))
            {
                _t12Probe = _Lib.StaticHelper.LoadT12Probe(Path);
            }
            if(_t12Probe == null)
            {
                Logger.Error("Load(): _t12Probe is null");
            }
        }

        private Object GetValue(ParamE param)
        {
            Object res = null;
            try
            {
                // Loads lazily, so the first property access pays the file-read cost.
                if (_t12Probe == null)
                {
                    Load();
                }
                if (_t12Probe != null)
                {
                    switch (param)
                    {
                        case ParamE.LastModified:
                            try
                            {
                                // DateTime.Parse uses the current culture, so how DateLastChange
                                // is read depends on the machine's regional settings.
                                res = DateTime.Parse(_t12Probe.DateLastChange);
                            }
                            catch (Exception)
                            {
                                // Returns early with a boxed MaxValue, skipping res.
                                return DateTime.MaxValue;
                            }
                            break;
                        case ParamE.GUID:
                            res = _t12Probe.GUID;
                            break;
                        case ParamE.Label:
                            res = _t12Probe.Label;
                            break;
                        case ParamE.R0:
                            res = _t12Probe.R0;
                            break;
                        case ParamE.RTPW:
                            res = _t12Probe.RTPW;
                            break;
                    }
                }
            }
            catch(Exception)
            {

            }
            // Stays null if the load failed or any step threw.
            return res;
        }


    }
}
