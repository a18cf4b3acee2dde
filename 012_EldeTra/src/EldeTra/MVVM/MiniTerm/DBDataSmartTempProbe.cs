/*
 * Holds smart temperature probe entries for Key = SmartTempProbe files and maps each to an
 * equipment request that DBDataBase.Exectue sends.
 */
using BriraBex.Command;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class DBDataSmartTempProbe : DBDataBase
    {
        /// <summary>
        /// Same fields as the optic-flow and Peltier entries. TimeStamp and TempProbeID stay in the
        /// file only.
        /// </summary>
        public class SmartTempProbeModule
        {
            public int? MBWNR { get; set; }
            public string SN { get; set; }
            public string ManufacturerSN { get; set; }
            public DateTime? TimeStamp { get; set; }
            public int? TempProbeID { get; set; }
        }

        public List<SmartTempProbeModule> SmartTempProbeModules { get; set; }

        public DBDataSmartTempProbe() : base()
        {
            // This key name lacks the Module suffix the other kinds use, and the template file
            // name written by WriteTemplateFiles follows it.
            Key = KeyE.SmartTempProbe;
        }

        static public DBDataBase CreateDummyStatic()
        {
            // WriteTemplateFiles calls this static method, which delegates to the virtual
            // CreateDummy through a temporary instance.
            return new DBDataSmartTempProbe().CreateDummy();
        }
        public override DBDataBase CreateDummy()
        {
            return new DBDataSmartTempProbe()
            {
                SmartTempProbeModules = new List<SmartTempProbeModule>()
                {
                    new SmartTempProbeModule() ,
                    new SmartTempProbeModule() 
                }
            };
        }

        /// <summary>
        /// Produces one POSTorPUTEquipmentDataReq per entry, using ManufacturerSN, SN and MBWNR.
        /// TempProbeID is not passed on.
        /// </summary>
        public override List<object> ConvertToJobs()
        {
            List<object> jobs = new List<object>();
            // Null if the JSON omits SmartTempProbeModules, and the foreach then throws. An empty
            // list gives an empty job list.
            foreach (SmartTempProbeModule item in SmartTempProbeModules)
            {
                POSTorPUTEquipmentDataReq commandPost = new POSTorPUTEquipmentDataReq()
                {
                    ManufacturerSN = item.ManufacturerSN,
                    SN = item.SN,
                    EquipmentMBWNR = item.MBWNR
                };
                jobs.Add(commandPost);
            }
            return jobs;
        }
    }
}
