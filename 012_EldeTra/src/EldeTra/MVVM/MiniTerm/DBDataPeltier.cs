/*
 * Carries a Peltier module list for a Key = PeltierModule file and maps each entry to a
 * POSTorPUTEquipmentDataReq that DBDataBase.Exectue sends.
 */
using BriraBex.Command;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class DBDataPeltier : DBDataBase
    {
        /// <summary>
        /// JSON shape of one entry. Only MBWNR, SN and ManufacturerSN are read when requests are
        /// built.
        /// </summary>
        public class PeltierModule
        {
            public int? MBWNR { get; set; }
            public string SN { get; set; }
            public string ManufacturerSN { get; set; }
            public DateTime? TimeStamp { get; set; }
            public int? TempProbeID { get; set; }
        }

        public List<PeltierModule> PeltierModules { get; set; }

        public DBDataPeltier() : base()
        {
            Key = KeyE.PeltierModule;
        }

        static public DBDataBase CreateDummyStatic()
        {
            // CreateDummy is a virtual instance method, so a throwaway instance is created just to
            // call it. The returned object is a second, separate instance.
            return new DBDataPeltier().CreateDummy();
        }
        public override DBDataBase CreateDummy()
        {
            return new DBDataPeltier()
            {
                PeltierModules = new List<PeltierModule>()
                {
                    new PeltierModule() ,
                    new PeltierModule() 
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
            // Null when the file has no PeltierModules property, and the loop then throws inside
            // Exectue's try. An empty list yields no jobs, which Exectue treats as success.
            foreach (PeltierModule item in PeltierModules)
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
