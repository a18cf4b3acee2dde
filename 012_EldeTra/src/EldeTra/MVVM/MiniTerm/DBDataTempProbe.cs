/*
 * Holds temperature probe entries, including a channel and six coefficients, for Key =
 * TempProbeModule files, and turns each entry into one equipment request for DBDataBase.Exectue.
 */
using BriraBex.Command;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class DBDataTempProbe : DBDataBase
    {
        /// <summary>
        /// Channel and Coeff1 to Coeff6 are kept in the JSON; only the identifying fields reach the
        /// request.
        /// </summary>
        public class TempProbeModule
        {
            public int? MBWNR { get; set; }
            public string SN { get; set; }
            public string ManufacturerSN { get; set; }
            public DateTime? TimeStamp { get; set; }
            public string Channel { get; set; }
            public double? Coeff1 { get; set; }
            public double? Coeff2 { get; set; }
            public double? Coeff3 { get; set; }
            public double? Coeff4 { get; set; }
            public double? Coeff5 { get; set; }
            public double? Coeff6 { get; set; }
        }

        public List<TempProbeModule> TempProbeModules { get; set; }

        public DBDataTempProbe() : base()
        {
            // FromFile chooses this class when the file's Key text equals TempProbeModule.
            Key = KeyE.TempProbeModule;
        }

        static public DBDataBase CreateDummyStatic()
        {
            return new DBDataTempProbe().CreateDummy();
        }
        public override DBDataBase CreateDummy()
        {
            // Two empty entries, so with default serializer settings the template shows all eleven
            // properties per entry as null.
            return new DBDataTempProbe()
            {
                TempProbeModules = new List<TempProbeModule>()
                {
                    new TempProbeModule() ,
                    new TempProbeModule() 
                }
            };
        }

        /// <summary>
        /// Produces one POSTorPUTEquipmentDataReq per entry, in list order, using ManufacturerSN, SN
        /// and MBWNR.
        /// </summary>
        public override List<object> ConvertToJobs()
        {
            List<object> jobs = new List<object>();
            // A missing TempProbeModules property leaves this null, and the loop then throws into
            // Exectue's catch. Jobs follow list order, so Exectue sends them in file order.
            foreach (TempProbeModule item in TempProbeModules)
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
