/*
 * Keeps process-wide shared values, such as chamber readings, heatmap color limits and display
 * digit counts, and reads and writes the T12 settings and probe files kept under the application's
 * startup folder. The path properties build the settings\T12 folder and its probe subfolders, and
 * they create each folder when it is read. Saving or loading the configuration copies its display
 * values into the static fields, so later readers of ColorMinTemp and the other display fields see
 * the values from the last save or load. Probe files are named "Label GUID.T12Probe". An
 * old-format file is converted when it is loaded, and saving a list moves every unmatched probe
 * file to the Delete folder.
 */
namespace EldeTra.MVVM._Lib
{
    using NLog;
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows.Forms;
    using System.Windows.Media;

    using DRASATIX.WPF.Tools.File;
    using EldeTra.MVVM.T12;

    public static class StaticHelper
    {
        #region Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public static int ChamberPressureCnt { get; set; }
        public static int ChamberTemperatureCnt { get; set; }

        public static double ChamberPressure = 100;
        public static double ChamberTemperature = -999;
        public static double SatTemp = -999;
        public static int SatTempCnt = 0;
        public static double[] PRT2Temps = new[] { -999.0, -999.0, -999.0, -999.0, -999.0 };
        public static double ChamberEvaluationReferenceDP = 33;
        public static double u1 = 1;

        // Used to colorscale the heatmap
        public static double ColorMinTemp = 0;
        /// <summary>
        /// Both color limits, the two digit counts and GraphHalfRange are overwritten from
        /// T12settings each time the configuration is saved or loaded, so these initial values only
        /// hold until then.
        /// </summary>
        public static double ColorMaxTemp = 40;

        public static double ActualValueNumDigits = 3;
        public static double AvgValueNumDigits = 3;
        public static double GraphHalfRange = 1;

        public enum PermissionE { Allowed, Denied }

        /// <summary>
        /// Relative to Application.StartupPath; the other folder properties build on it.
        /// </summary>
        private static string subfolderT12 = @"settings\T12";

        #endregion

        #region properties

        /// <summary>
        /// Each read checks the folder and creates it if needed. A creation failure only shows a
        /// message box, and the path is still returned, so callers can get a path that does not
        /// exist.
        /// </summary>
        public static string T12Path
        {
            get
            {
                var retval = Application.StartupPath + "\\" + subfolderT12;
                if (Directory.Exists(retval) == false)
                    try
                    {
                        Directory.CreateDirectory(retval);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Error creating directory " + retval);
                    }

                return retval;
            }
        }

        /// <summary>
        /// Directory.CreateDirectory creates missing parent folders too, so this works even if
        /// T12Path was never read.
        /// </summary>
        public static string T12ProbesPath
        {
            get
            {
                var retval = Application.StartupPath + "\\" + subfolderT12 + "\\probes";
                if (Directory.Exists(retval) == false)
                    try
                    {
                        Directory.CreateDirectory(retval);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Error creating directory " + retval);
                    }

                return retval;
            }
        }

        /// <summary>
        /// Returns null when the probes folder is missing, for example after its creation failed.
        /// Here CreateDirectory is not wrapped in a try, so its exceptions reach the caller.
        /// </summary>
        public static string T12ProbesBackupPath
        {
            get
            {
                if (string.IsNullOrEmpty(T12ProbesPath) == false && Directory.Exists(T12ProbesPath))
                {
                    var retval = Path.Combine(T12ProbesPath, "Backup");

                    if (!Directory.Exists(retval))
                    {
                        Directory.CreateDirectory(retval);
                    }

                    return retval;
                }

                return null;
            }
        }

        /// <summary>
        /// SaveT12Probes copies unmatched probe files here before deleting them; when this returns
        /// null they are deleted without a copy.
        /// </summary>
        public static string T12ProbesDeletePath
        {
            get
            {
                if (string.IsNullOrEmpty(T12ProbesPath) == false && Directory.Exists(T12ProbesPath))
                {
                    var retval = Path.Combine(T12ProbesPath, "Delete");

                    if (!Directory.Exists(retval))
                    {
                        Directory.CreateDirectory(retval);
                    }

                    return retval;
                }

                return null;
            }
        }

        /// <summary>
        /// Same pattern as the Backup and Delete folders: the subfolder is created on demand, and
        /// the result is null if the probes folder is missing.
        /// </summary>
        public static string T12ProbesReactivationPath
        {
            get
            {
                if (string.IsNullOrEmpty(T12ProbesPath) == false && Directory.Exists(T12ProbesPath))
                {
                    var retval = Path.Combine(T12ProbesPath, "Reactivation");

                    if (!Directory.Exists(retval))
                    {
                        Directory.CreateDirectory(retval);
                    }

                    return retval;
                }

                return null;
            }
        }

        #endregion        

        #region T12Configuration

        /// <summary>
        /// For example, sn "1234" gives "&lt;startup&gt;\settings\T12\1234.config".
        /// </summary>
        public static string FileNameConfiguration(string sn)
        {
            return T12Path + "\\" + sn + ".config";
        }

        /// <summary>
        /// Shares the folder with the configuration file and differs only by suffix, e.g.
        /// "1234.channels.config".
        /// </summary>
        public static string FileNameChannels(string sn)
        {
            return T12Path + "\\" + sn + ".channels.config";
        }

        /// <summary>
        /// o must be a T12settings, or the cast throws before any static field or file changes. The
        /// static display values are updated before the file is written, so they change even if
        /// serialization fails.
        /// </summary>
        public static void SaveT12Configuration(object o, string sn)
        {
            T12settings settings = (T12settings)o;
            ColorMinTemp = settings.ColorMinTemp;
            ColorMaxTemp = settings.ColorMaxTemp;
            ActualValueNumDigits = settings.DigitActualValues;
            AvgValueNumDigits = settings.DigitAvgValues;
            GraphHalfRange = settings.GraphHalfRange;

            FileSerializerBase.SerializeObject(o, FileNameConfiguration(sn));
        }

        /// <summary>
        /// A null result from the deserializer returns null and leaves the static display values
        /// unchanged.
        /// </summary>
        public static T12settings LoadT12Configuration(string sn)
        {
            object o = FileSerializerBase.DeserializeObject(FileNameConfiguration(sn));
            if (o == null) return null;

            T12settings settings = (T12settings)o;
            ColorMinTemp = settings.ColorMinTemp;
            ColorMaxTemp = settings.ColorMaxTemp;
            ActualValueNumDigits = settings.DigitActualValues;
            AvgValueNumDigits = settings.DigitAvgValues;
            GraphHalfRange = settings.GraphHalfRange;

            return settings;
        }

        /// <summary>
        /// Each file is deserialized twice, once to test and once to add. An old-format file is
        /// converted and rewritten during the first call, so the second call reads the new format.
        /// Unreadable files return null and are skipped.
        /// </summary>
        public static ObservableCollection<T12Probe> LoadT12Probes()
        {
            var retval = new ObservableCollection<T12Probe>();
            DirectoryInfo di = new DirectoryInfo(T12ProbesPath);
            FileInfo[] files = di.GetFiles("*.T12Probe");
            for (int i = 0; i < files.Length; i++)
            {
                if (LoadT12Probe(T12ProbesPath + "\\" + files[i].Name) != null)
                {
                    retval.Add(LoadT12Probe(T12ProbesPath + "\\" + files[i].Name));
                }
            }
            return retval;
        }

        /// <summary>
        /// A null probe yields a new empty T12Probe, not null. Otherwise the file name is built
        /// from the current Label, and the result is null if that file can't be read.
        /// </summary>
        public static T12Probe LoadT12Probe(T12Probe probe)
        {
            T12Probe retval = new T12Probe();
            if (probe != null)
            {
                retval = LoadT12Probe(T12ProbesPath + "\\" + probe.Label + " " + probe.GUID + ".T12Probe");
            }

            return retval;
        }

        /// <summary>
        /// Tries the new format first, then the old one. Errors are only written to the console,
        /// and null is returned when both attempts fail.
        /// </summary>
        public static T12Probe LoadT12Probe(string filePath)
        {
            T12Probe retval = null;

            try
            {
                // If the cast fails, or the deserializer returns null and the next line throws,
                // the exception is caught, retval stays null, and the old-format path runs.
                retval = (T12Probe)FileSerializerBase.DeserializeObject(filePath);
                // OldLabel records the label the file is stored under, so the revert and delete
                // methods can find the file after the label is edited.
                retval.OldLabel = retval.Label;
                Console.WriteLine("load ok");
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            if (retval == null)
            {
                try
                {
                    var old_retval = (Instruments.DRASATIX.T12.T12ProbeOldFormat) FileSerializerBase.DeserializeObject(filePath);

                    // FromOldFormat builds the new probe; retval is still null here, so it is
                    // called on a fresh probe.
                    retval = new T12Probe().FromOldFormat(old_retval);
                    retval.OldLabel = retval.Label;

                    // For example, "...\probes\P1 abc.T12Probe" is moved to
                    // "...\probes\OldFormat\P1 abc.T12Probe.V00", and a new-format file is then
                    // written at the original path.
                    string oldFormatDir = Path.Combine(Path.GetDirectoryName(filePath), "OldFormat");
                    if (!Directory.Exists(oldFormatDir))
                    {
                        Directory.CreateDirectory(oldFormatDir);
                    }

                    File.Move(filePath, Path.Combine(oldFormatDir, Path.GetFileName(filePath) + ".V00"));

                    // Re-serialize the probe with the new format
                    FileSerializerBase.SerializeObject(retval, filePath);
                    Console.WriteLine("load ok (with conversion from old to new format)");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            } 

            return retval;
        }

        /// <summary>
        /// Reloads the file stored under OldLabel and discards in-memory edits. The result is null
        /// if that file can't be read.
        /// </summary>
        public static T12Probe RevertT12ProbeSVN(T12Probe probe)
        {
            if (probe != null)
            {
               probe = LoadT12Probe(T12ProbesPath + "\\" + probe.OldLabel + " " + probe.GUID + ".T12Probe");
            }

            return probe;
        }

        /// <summary>
        /// Deletes the file under OldLabel, the name it was last loaded with, even if the label has
        /// been changed since. On failure the message names the current Label.
        /// </summary>
        public static void DeleteT12ProbeSVN(T12Probe probe)
        {
            try
            {
                File.Delete(T12ProbesPath + "\\" + probe.OldLabel + " " + probe.GUID + ".T12Probe");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not delete " + probe.Label);
            }
        }

        /// <summary>
        /// LoadT12Probe is passed to FileSync.Load as the loader, and the result is cast back to
        /// T12Probe.
        /// </summary>
        public static T12Probe RevertT12Probe(T12Probe probe)
        {
            if (probe != null) 
            {
                probe = (T12Probe)FileSync.Load(probe.OldLabel + " " + probe.GUID + ".T12Probe", T12ProbesPath, LoadT12Probe);
            }

            return probe;
        }

        public static void SaveT12Probes(ObservableCollection<T12Probe> probes, DateTime updateTime)
        {
            foreach (T12Probe probe in probes)
            {
                // Each probe's write goes through MainWindow.FileHandlingT12Probe; the check below
                // runs after all of them.
                MainWindow.FileHandlingT12Probe.SaveT12Probe(probe, updateTime);
            }

            // After saving, any .T12Probe file whose name is not exactly "Label GUID.T12Probe" for
            // some probe in the list is moved to the Delete folder. An empty list therefore removes every probe file,
            // and so does a file left under a renamed label.
            DirectoryInfo di = new DirectoryInfo(T12ProbesPath);
            FileInfo[] files = di.GetFiles("*.T12Probe");
            foreach (FileInfo file in files)
            {
                bool found = false;
                foreach (T12Probe probe in probes)
                {
                    // CompareTo is a culture-sensitive, case-sensitive comparison, so a file
                    // differing only in letter case counts as unmatched and is removed.
                    if (file.Name.CompareTo(probe.Label + " " + probe.GUID + ".T12Probe") == 0)
                    {
                        found = true;
                        break;
                    }
                }

                if (found == false)
                {
                    var deletePath = T12ProbesDeletePath;
                    if (deletePath != null)
                    {
                        // The overwrite flag replaces a same-named copy left by an earlier
                        // deletion.
                        file.CopyTo(Path.Combine(deletePath, file.Name), true);
                    }
                    file.Delete();
                }
            }
        }

        public static void DeleteT12Probe(T12Probe probe)
        {
            try
            {
                // Targets the name under OldLabel, so the file is found after a rename of the
                // in-memory probe.
                FileSync.Delete(probe.OldLabel + " " + probe.GUID + ".T12Probe", null, T12ProbesPath, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not delete " + probe.Label);
            }
        }

        public static void SaveT12ChannelConfiguration(MT12ChannelConfiguration config, string sn)
        {
            FileSerializerBase.SerializeObject(config, FileNameChannels(sn));
        }

        /// <summary>
        /// Returns null when the deserializer gives nothing; a non-null object of another type
        /// makes the cast throw.
        /// </summary>
        public static MT12ChannelConfiguration LoadT12ChannelConfiguration(string sn)
        {
            object o = FileSerializerBase.DeserializeObject(FileNameChannels(sn));
            if (o == null) return null;

            return (MT12ChannelConfiguration)o;
        }

        /// <summary>
        /// FileMode.Open without an access argument opens for read and write, and the file is
        /// closed at once. Only UnauthorizedAccessException maps to Denied; errors such as a
        /// missing or locked file propagate to the caller.
        /// </summary>
        public static PermissionE CheckPermission(string filename, Type type)
        {
            try
            {
                File.Open(filename, FileMode.Open).Close();
            }
            catch (UnauthorizedAccessException)
            {
                return PermissionE.Denied;
            }
            return (PermissionE.Allowed);
        }
        #endregion
        /// <summary>
        /// Four bands of width 0.25 each sweep one channel between 0 and 255; the factor 1020 is
        /// 255 / 0.25. For example, 0.1 gives (0, 102, 255), and 0.6 becomes 0.1 in its band,
        /// giving (102, 255, 0). Values of 1 or more give pure red, and 0.25 exactly starts the
        /// second band as (0, 255, 255).
        /// </summary>
        public static Color GetHeatColor(double value)
        {
            if (value < 0.25) return Color.FromRgb(0, (byte)(1020 * value), 255);
            if (value < 0.5)
            {
                value -= 0.25;
                return Color.FromRgb(0, 255, (byte)(255 - 1020 * value));
            }
            if (value < 0.75)
            {
                value -= 0.5;
                return Color.FromRgb((byte)(1020 * value), 255, 0);
            }
            if (value < 1)
            {
                value -= 0.75;
                return Color.FromRgb(255, (byte)(255 - 1020 * value), 0);
            }
            return Color.FromRgb(255, 0, 0);
        }
    }
}
