/*
 * Holds reference-resistor module data for Key = RefResModule files, converted into one equipment
 * request per entry for DBDataBase.Exectue.
 */
using BriraBex.Command;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class DBDataRefRes : DBDataBase
    {
        /// <summary>
        /// Channel, ResLowInOhms, ResHighInOhms and TimeStamp live only in the JSON; ConvertToJobs
        /// does not copy them.
        /// </summary>
        public class RefResModule
        {
            public int? MBWNR { get; set; }
            public string SN { get; set; }
            public string ManufacturerSN { get; set; }
            public DateTime? TimeStamp { get; set; }
            public string Channel { get; set; }
            public double? ResLowInOhms { get; set; }
            public double? ResHighInOhms { get; set; }
        }

        public List<RefResModule> RefResModules { get; set; }

        public DBDataRefRes() : base()
        {
            // Set before any JSON is applied. Deserialization then overwrites it with the file's
            // value, which FromFile has already matched to RefResModule.
            Key = KeyE.RefResModule;
        }

        static public DBDataBase CreateDummyStatic()
        {
            return new DBDataRefRes().CreateDummy();
        }
        public override DBDataBase CreateDummy()
        {
            // Two blank entries, so with default serializer settings the template lists all seven
            // property names with null values.
            return new DBDataRefRes()
            {
                RefResModules = new List<RefResModule>()
                {
                    new RefResModule() ,
                    new RefResModule() 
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
            foreach (RefResModule item in RefResModules)
            {
                // Nullable values pass through unchanged. An entry with MBWNR absent gives
                // EquipmentMBWNR null.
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
