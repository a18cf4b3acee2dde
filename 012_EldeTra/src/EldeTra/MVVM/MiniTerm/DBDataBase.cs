/*
 * Reads and writes the JSON equipment files, where the "Key" value names which of five subclasses
 * holds the module list. FromFile pulls that value out of the raw text with a regex, then
 * deserializes the whole file as the matching subclass. ToFile writes any instance back as
 * indented JSON. Exectue asks the subclass's ConvertToJobs for request objects and sends each one
 * through BriraBex.Custom.Equipment.CreateOrUpdate. WriteTemplateFiles feeds each subclass's
 * CreateDummyStatic into ToFile. Exectue, FromFile and ToFile catch exceptions and add a message
 * to the caller's errors list instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using BriraBex;
using BriraBex.Command;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Text.RegularExpressions;

namespace EldeTra.MVVM.MiniTerm
{
    public class DBDataBase
    {
        /// <summary>
        /// Each subclass constructor sets its own member. FromFile compares the file's text against
        /// these names. Invalid is the default (0) for a plain DBDataBase and has no branch in
        /// FromFile.
        /// </summary>
        public enum KeyE
        {
            Invalid,
            RefResModule,
            TempProbeModule,
            OpticFlowModule,
            PeltierModule,
            SmartTempProbe
        }

        /// <summary>
        /// Json.NET gives properties order -1 by default, so order -2 puts Key and Employee ahead
        /// of the subclass properties. Key is therefore written first and a comma follows it, which
        /// the FromFile regex needs. StringEnumConverter writes the member name, such as
        /// "RefResModule", rather than its number.
        /// </summary>
        [JsonProperty(Order = -2)]
        [JsonConverter(typeof(StringEnumConverter))]
        public KeyE Key { get; set; }

        [JsonProperty(Order = -2)]
        public string Employee { get; set; }

        /// <summary>
        /// Returns null here. On a plain DBDataBase, the foreach in Exectue then throws; Exectue
        /// catches the exception and returns false.
        /// </summary>
        public virtual List<object> ConvertToJobs()
        {
            return null;
        }

        /// <summary>
        /// Runs every job of type POSTorPUTEquipmentDataReq against the service. Jobs of other
        /// types are skipped. True when every job was stored. An exception stops the loop and is
        /// recorded in errors, prefixed with the class and method name.
        /// </summary>
        public bool Exectue(string apiServerUrl, ref List<string> errors)
        {
            bool result = false;
            try
            {
                List<object> jobs = ConvertToJobs();
                bool allStored = true;
                foreach (object job in jobs)
                {
                    if (job is POSTorPUTEquipmentDataReq commandPOST)
                    {
                        // The call comes before && allStored so that every job is still sent after
                        // an earlier failure. Reversed, short-circuiting would skip the remaining
                        // calls. A result of -1 counts as failure: results 5, -1, 7 send all three
                        // jobs and leave allStored false.
                        allStored = (BriraBex.Custom.Equipment.CreateOrUpdate(apiServerUrl, commandPOST, ref errors) != -1) && allStored;
                    }
                }
                // An empty job list gives true. An exception skips this line, so result keeps
                // false.
                result = allStored;
            }
            catch (Exception ex)
            {
                errors.Add($"{MethodBase.GetCurrentMethod().ReflectedType.FullName}.{MethodBase.GetCurrentMethod().Name}(): {ex.Message}");
            }
            return result;
        }

        public static DBDataBase FromFile(string filePath, ref List<string> errors)
        {
            DBDataBase resultObj = null;
            try
            {
                if (!File.Exists(filePath))
                {
                    // A missing file returns null without adding anything to errors. An
                    // unrecognised Key does the same.
                    return null;
                }
                string json = File.ReadAllText(filePath);
                // The dot does not match line breaks, so the match must sit on one line, as it
                // does in indented output. The greedy group runs up to the last quote-comma on
                // that line. For the line "Key": "PeltierModule", group 1 (the only group) holds
                // PeltierModule.
                Regex jsonKeyRegEx = new Regex(".*\"Key\"\\s*:\\s*\"(?<key>.*)\",.*");
                Match matchResult = jsonKeyRegEx.Match(json);
                if (matchResult.Success)
                {
                    // string.Compare without options is case-sensitive, so "peltiermodule" matches
                    // no branch. The subclass constructor sets Key, then the JSON value overwrites
                    // it with the same name.
                    if (string.Compare(matchResult.Groups[1].Value, KeyE.RefResModule.ToString()) == 0)
                    {
                        resultObj = JsonConvert.DeserializeObject<DBDataRefRes>(json);
                    }
                    else if (string.Compare(matchResult.Groups[1].Value, KeyE.TempProbeModule.ToString()) == 0)
                    {
                        resultObj = JsonConvert.DeserializeObject<DBDataTempProbe>(json);
                    }
                    else if (string.Compare(matchResult.Groups[1].Value, KeyE.OpticFlowModule.ToString()) == 0)
                    {
                        resultObj = JsonConvert.DeserializeObject<DBDataOpticFlow>(json);
                    }
                    else if (string.Compare(matchResult.Groups[1].Value, KeyE.PeltierModule.ToString()) == 0)
                    {
                        resultObj = JsonConvert.DeserializeObject<DBDataPeltier>(json);
                    }
                    else if (string.Compare(matchResult.Groups[1].Value, KeyE.SmartTempProbe.ToString()) == 0)
                    {
                        resultObj = JsonConvert.DeserializeObject<DBDataSmartTempProbe>(json);
                    }
                }
            }
            catch (System.Exception ex)
            {
                errors.Add($"{MethodBase.GetCurrentMethod().ReflectedType.FullName}.{MethodBase.GetCurrentMethod().Name}(): {ex.Message}");
            }
            return resultObj;
        }

        public static bool ToFile(string filePath, DBDataBase data, ref List<string> errors)
        {
            bool result = false;
            try
            {
                // Serializes the runtime type, so subclass lists are written even though the
                // parameter is typed DBDataBase. An existing file is overwritten.
                string json = JsonConvert.SerializeObject(data, Formatting.Indented);
                File.WriteAllText(filePath, json);
                result = true;
            }
            catch (Exception ex)
            {
                errors.Add($"{MethodBase.GetCurrentMethod().ReflectedType.FullName}.{MethodBase.GetCurrentMethod().Name}(): {ex.Message}");
            }
            return result;
        }

        public static void WriteTemplateFiles(ref List<string> errors)
        {
            // Resolved against the process's current directory. A failure creating it is not
            // caught here; failures while writing files are caught inside ToFile and end up in
            // errors.
            string templateDirectory = Path.Combine(Directory.GetCurrentDirectory(), "templates");
            if (!Directory.Exists(templateDirectory))
            {
                Directory.CreateDirectory(templateDirectory);
            }
            
            //RefRes
            string filePath = Path.Combine(templateDirectory, $"Module_{KeyE.RefResModule}_Template.json");
            // Names follow Module_<Key>_Template.json, such as Module_RefResModule_Template.json.
            // ToFile's result is ignored, so each template is attempted even after one fails.
            DBDataRefRes refResModule = DBDataRefRes.CreateDummyStatic() as DBDataRefRes;
            DBDataBase.ToFile(filePath, refResModule, ref errors);

            //TempProbe
            filePath = Path.Combine(templateDirectory, $"Module_{KeyE.TempProbeModule}_Template.json");
            DBDataTempProbe tempProbeModule = DBDataTempProbe.CreateDummyStatic() as DBDataTempProbe;
            DBDataBase.ToFile(filePath, tempProbeModule, ref errors);

            //Optic Flow
            filePath = Path.Combine(templateDirectory, $"Module_{KeyE.OpticFlowModule}_Template.json");
            DBDataOpticFlow opticFlowModule = DBDataOpticFlow.CreateDummyStatic() as DBDataOpticFlow;
            DBDataBase.ToFile(filePath, opticFlowModule, ref errors);

            //Peltier
            filePath = Path.Combine(templateDirectory, $"Module_{KeyE.PeltierModule}_Template.json");
            DBDataPeltier peltierModule = DBDataPeltier.CreateDummyStatic() as DBDataPeltier;
            DBDataBase.ToFile(filePath, peltierModule, ref errors);

            //SmartTempProbe
            filePath = Path.Combine(templateDirectory, $"Module_{KeyE.SmartTempProbe}_Template.json");
            DBDataSmartTempProbe smartTempProbe = DBDataSmartTempProbe.CreateDummyStatic() as DBDataSmartTempProbe;
            DBDataBase.ToFile(filePath, smartTempProbe, ref errors);
        }

        public virtual DBDataBase CreateDummy()
        {
            // Has no module list, so serializing it yields only Key (Invalid) and Employee.
            return new DBDataBase();
        }
    }
}
