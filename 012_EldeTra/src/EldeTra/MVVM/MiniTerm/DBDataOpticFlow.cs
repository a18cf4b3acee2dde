/*
 * Holds an optic-flow module list for a Key = OpticFlowModule file and turns each entry into an
 * equipment request for DBDataBase.Exectue.
 */
using BriraBex.Command;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class DBDataOpticFlow : DBDataBase
    {
        /// <summary>
        /// One JSON entry. TimeStamp and TempProbeID round-trip through the file but do not reach
        /// the request.
        /// </summary>
        public class OpticFlowModule
        {
            public int? MBWNR { get; set; }
            public string SN { get; set; }
            public string ManufacturerSN { get; set; }
            public DateTime? TimeStamp { get; set; }
            public int? TempProbeID { get; set; }
        }


        public List<OpticFlowModule> OpticFlowModules { get; set; }

        public DBDataOpticFlow() : base()
        {
            // Sets the discriminator that ToFile writes and that FromFile matches to choose this
            // class.
            Key = KeyE.OpticFlowModule;
        }

        static public DBDataBase CreateDummyStatic()
        {
            return new DBDataOpticFlow().CreateDummy();
        }
        public override DBDataBase CreateDummy()
        {
            // Two entries with every property unset, so the template shows the list shape and the
            // field names.
            return new DBDataOpticFlow()
            {
                OpticFlowModules = new List<OpticFlowModule>()
                {
                    new OpticFlowModule() ,
                    new OpticFlowModule() 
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
            // A file without OpticFlowModules leaves this list null, and the foreach then throws.
            // Exectue catches that and returns false.
            foreach (OpticFlowModule item in OpticFlowModules)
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
