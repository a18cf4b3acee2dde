/*
 * Serializable holder of two parallel per-probe arrays, names and active flags. Each starts with
 * 16 entries: null names and false flags. The setters replace an array without checking its
 * length.
 */
using System;

namespace EldeTra.MVVM.T12
{
    [Serializable]
    public class MT12ChannelConfiguration
    {
        public string[] ProbeNames
        {
            get { return probeNames; }
            set { probeNames = value; }
        }

        public bool[] ProbeActive
        {
            get { return probeActive; }
            set { probeActive = value; }
        }

        string[] probeNames = new string[16];
        bool[] probeActive = new bool[16];
    }
}
