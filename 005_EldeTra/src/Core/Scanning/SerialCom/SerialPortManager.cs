/*
 * Keeps one LockableSerialPort per port name in a process-wide registry, created on first access
 * and then filled with the system's port names after the feature set's name cleaning. Every
 * dictionary access goes through one static lock object, and Get adds unknown names on demand, so
 * callers such as the scan worker always receive a port object. Lock and Unlock apply a port lock
 * under a fixed owner name to a list of ports, minus any excepted ones.
 */
using static EldeTra.Core.FeatureSettings.Common;
using DRASATIX.WPF.Tools.Communication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldeTra.Core.Scanning.SerialCom
{
    public class SerialPortManager
    {
        private static SerialPortManager instance;
        public static SerialPortManager Instance
        {
            get
            {
                // The lock makes creation and the initial fill happen once even with concurrent
                // first calls; AddAllAvailable takes the same lock again, which is allowed on the
                // same thread.
                lock (_lockObj)
                {
                    if (instance == null)
                    {
                        instance = new SerialPortManager();
                        instance.AddAllAvailable();
                    }
                }
                return instance;
            }
        }

        private Dictionary<String, LockableSerialPort> _serialPorts = new Dictionary<string, LockableSerialPort>();
        private static object _lockObj = new object();

        public SerialPortManager()
        {
        }

        /// <summary>
        /// Returns the total registry size, not the number just added; names already present keep
        /// their existing port object.
        /// </summary>
        public int AddAllAvailable()
        {
            lock (_lockObj)
            {
                var allPorts = LockableSerialPort.GetPortNamesExtended(
                                                    Controller.Instance.FeatureSet.CommunicationSettings.SerialPortCommon.PortNamesSimpleCleaning,
                                                    Controller.Instance.FeatureSet.CommunicationSettings.SerialPortCommon.PortNamesRegexCleaning);
                foreach (var port in allPorts)
                {
                    Add(port);
                }
                return _serialPorts.Count;
            }
        }

        public LockableSerialPort Add(String portName, LockableSerialPort serialPort = null)
        {
            lock (_lockObj)
            {
                if (!_serialPorts.ContainsKey(portName))
                {
                    // An existing entry wins over a passed-in port, which is then ignored; new
                    // ports without one are created with fixed constructor values.
                    var tmpPort = (serialPort == null) ? new LockableSerialPort(portName, 0, 1500, 1500) : serialPort;
                    _serialPorts.Add(portName, tmpPort);
                }
                return _serialPorts[portName];
            }
        }

        public void RemoveAll()
        {
            lock (_lockObj)
            {
                // ToList copies the entries so Remove can change the dictionary during the loop.
                foreach (var item in _serialPorts.ToList())
                {
                    this.Remove(item.Key);
                }
                return;
            }
        }

        public void Remove(String portName)
        {
            lock (_lockObj)
            {
                if (_serialPorts.ContainsKey(portName))
                {
                    // The port is closed before its entry is dropped from the registry.
                    _serialPorts[portName].Close("SerialPortManager");
                    _serialPorts.Remove(portName);
                }
            }
        }

        public LockableSerialPort Get(String portName)
        {
            lock (_lockObj)
            {
                if (!_serialPorts.ContainsKey(portName))
                {
                    Add(portName);
                }
                return _serialPorts[portName];
            }
        }

        /// <summary>
        /// Returns true only if every non-excepted port locked; a failure does not stop the loop,
        /// so ports locked before it stay locked.
        /// </summary>
        public bool Lock(List<String> portNames, List<String> exceptedPorts = null)
        {
            bool lockStateOk = true;
            foreach (var portName in portNames)
            {
                if (exceptedPorts != null && exceptedPorts.Contains(portName))
                {
                    continue;
                }
                var slocp = SerialPortManager.Instance.Get(portName);
                if (slocp == null)
                {
                    continue;
                }
                lockStateOk &= slocp.Lock("ThirdParty");
            }
            return lockStateOk;
        }

        /// <summary>
        /// Mirrors Lock with the same owner name; the result is true only if every non-excepted
        /// port unlocked.
        /// </summary>
        public bool Unlock(List<String> portNames, List<String> exceptedPorts = null)
        {
            bool lockStateOk = true;
            foreach (var portName in portNames)
            {
                if (exceptedPorts != null && exceptedPorts.Contains(portName))
                {
                    continue;
                }
                var slocp = SerialPortManager.Instance.Get(portName);
                if (slocp == null)
                {
                    continue;
                }
                lockStateOk &= slocp.Unlock("ThirdParty");
            }
            return lockStateOk;
        }
    }
}
