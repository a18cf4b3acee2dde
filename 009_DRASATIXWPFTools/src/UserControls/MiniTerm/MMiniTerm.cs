/*
 * Stores a tree of MCommand groups and moves it to and from an XML file, by default
 * .\settings\MiniTerm\MMiniTerm.xml relative to the working directory. GetDefaultPath builds that
 * path and creates its folder. Serialize writes an instance with XmlSerializer, and Deserialize
 * reads one back, first seeding a missing file with the GetDummyData sample tree. The public
 * constructor only ensures the default file exists and does not load it, so callers get data
 * through Deserialize. FilePath is not part of the XML and is filled in after a save or load.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace DRASATIX.WPF.Tools.UserControls.MiniTerm
{
    public class MMiniTerm
    {
        /// <summary>
        /// Starts as an empty string, so an instance that was never saved or loaded reports ""
        /// rather than null.
        /// </summary>
        private string _filePath = string.Empty;

        /// <summary>
        /// Serialized as a Groups element with one Group element per top-level MCommand.
        /// </summary>
        [XmlArray("Groups")]
        [XmlArrayItem("Group")]
        public ObservableCollection<MCommand> Groups { get; set; }

        /// <summary>
        /// Excluded from the XML so the file does not record its own location. Serialize(MMiniTerm,
        /// string) and Deserialize(string) set it afterwards.
        /// </summary>
        [XmlIgnore]
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        /// <summary>
        /// Builds an instance without touching the disk and leaves Groups null. Inside this class,
        /// new MMiniTerm() binds to this constructor rather than the public one, because a
        /// candidate with no omitted optional parameters wins overload resolution.
        /// </summary>
        private MMiniTerm()
        {
        }

        /// <summary>
        /// With the defaults, constructing an instance writes an empty default file if none exists,
        /// but this object's Groups stays null. Pass false to avoid any file access.
        /// </summary>
        public MMiniTerm(bool createCommandsFileIfNotExistent = true, bool withDummyData = false)
        {
            if (createCommandsFileIfNotExistent)
                CreateDefaultFile(withDummyData);
        }

        /// <summary>
        /// Combining the two parts yields .\settings\MiniTerm\MMiniTerm.xml. It is resolved against
        /// the current working directory, and the folder is created as a side effect of merely
        /// asking for the path.
        /// </summary>
        private static string GetDefaultPath()
        {
            string dir = ".\\settings\\MiniTerm";
            string file = "MMiniTerm.xml";

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            return Path.Combine(dir, file);
        }

        /// <summary>
        /// Points FilePath at the default location even when the file already exists. It writes
        /// only when the file is missing, so an existing file is never overwritten here.
        /// </summary>
        public void CreateDefaultFile(bool withDummyData = false)
        {
            _filePath = GetDefaultPath();
            if (!System.IO.File.Exists(_filePath))
            {
                // Built with createCommandsFileIfNotExistent false. Passing true would call
                // CreateDefaultFile again while the file still does not exist, recursing without
                // end.
                MMiniTerm cmds = new MMiniTerm(false, false);
                // Without dummy data, the file holds an instance whose Groups is null.
                if (withDummyData)
                    cmds = GetDummyData();

                // The static overload is used so the written instance gets FilePath set to the
                // same default path.
                Serialize(cmds, _filePath);
            }
        }

        /// <summary>
        /// A null or empty path falls back to the default location. StreamWriter replaces any
        /// existing file contents, and FilePath on the passed instance is updated only after the
        /// write completes.
        /// </summary>
        public static void Serialize(MMiniTerm commands, string filePath = null)
        {
            if (string.IsNullOrEmpty(filePath))
                filePath = GetDefaultPath();

            XmlSerializer serializer = new XmlSerializer(typeof(MMiniTerm));
            TextWriter writer = new StreamWriter(filePath);
            serializer.Serialize(writer, commands);
            writer.Close();
            commands.FilePath = filePath;
        }

        /// <summary>
        /// Always writes to the default path and resets FilePath to it. An instance loaded through
        /// Deserialize(string) from another location is therefore saved to the default file, not
        /// back to where it came from.
        /// </summary>
        public void Serialize()
        {
            _filePath = GetDefaultPath();
            if (_filePath != null)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MMiniTerm));
                TextWriter writer = new StreamWriter(_filePath);
                serializer.Serialize(writer, this);
                writer.Close();
            }
        }

        public static MMiniTerm Deserialize()
        {
            // Going through GetDefaultPath also creates the settings folder if it is missing, so
            // the seeding step below can write there.
            return Deserialize(GetDefaultPath());
        }

        /// <summary>
        /// A missing file is first created with the sample tree from GetDummyData, so a first call
        /// returns example commands rather than an empty tree. The file is opened read-only with
        /// FileShare.Read, so other readers are not blocked.
        /// </summary>
        public static MMiniTerm Deserialize(string filePath)
        {
            MMiniTerm cmds = null;
            try
            {
                if (!System.IO.File.Exists(filePath))
                {
                    var newCmds = GetDummyData();
                    Serialize(newCmds, filePath);
                }

                // Runs after the seeding step, so on a first call the dummy tree is returned as
                // read back from disk, not the in-memory copy.
                using (FileStream s = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(MMiniTerm));
                    cmds = (MMiniTerm)deserializer.Deserialize(s);
                    // Set only after a successful read, since the XML itself carries no path.
                    cmds.FilePath = filePath;
                    s.Close();
                }
            }
            catch (Exception)
            {
                // Any failure is swallowed, such as malformed XML, a path whose folder does not
                // exist, or a locked file. It yields an instance from the private constructor with
                // Groups null and FilePath empty.
                cmds = new MMiniTerm();
            }
            return cmds;
        }

        /// <summary>
        /// Builds two top-level groups, Node_1 and Node_2, of identical shape. Each has two
        /// subgroups nesting down to fourth-level leaves, plus two leaf entries that carry Command
        /// and Description values, and every node is Enabled. The nested initializers add to each
        /// MCommand's existing Groups collection, so they rely on MCommand creating that collection
        /// itself.
        /// </summary>
        public static MMiniTerm GetDummyData()
        {
            // Uses the private constructor, so building sample data never triggers file creation.
            MMiniTerm commands = new MMiniTerm()
            {
                Groups = new ObservableCollection<MCommand>
                {
                    new MCommand { Enabled = true, Name = "Node_1", Groups = {
                                                                                new MCommand { Enabled = true, Name = "Node_1_1", Groups = {
                                                                                                                                            new MCommand { Enabled = true, Name = "Node_1_1_1", Groups = {
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_1_1_1_1" }
                                                                                                                                                                                                    }
                                                                                                                                            },
                                                                                                                                            new MCommand { Enabled = true, Name = "Node_1_1_2", Groups = {
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_1_1_2_1" },
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_1_1_2_2" },
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_1_1_2_3" }
                                                                                                                                                                                                    }
                                                                                                                                            }
                                                                                                                          }
                                                                                },
                                                                                new MCommand { Enabled = true, Name = "Node_1_2", Groups = {
                                                                                                                                            new MCommand { Enabled = true, Name = "Node_1_2_1", Groups = {
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_1_2_1_1" }
                                                                                                                                                                                                    }
                                                                                                                                            },
                                                                                                                                            new MCommand { Enabled = true, Name = "Node_1_2_2", Groups = {
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_1_2_2_1" },
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_1_2_2_2" }
                                                                                                                                                                                                    }
                                                                                                                                            }
                                                                                                                          }
                                                                                },
                                                                                new MCommand { Enabled = true, Name = "Node_1_3", Command = "Cmd_1_3", Description = "Desc_1_3" },
                                                                                new MCommand { Enabled = true, Name = "Node_1_4", Command = "Cmd_1_4", Description = "Desc_1_4" }
                                                                            }
                    },
                    new MCommand { Enabled = true, Name = "Node_2", Groups = {
                                                                                new MCommand { Enabled = true, Name = "Node_2_1", Groups = {
                                                                                                                                            new MCommand { Enabled = true, Name = "Node_2_1_1", Groups = {
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_2_1_1_1" }
                                                                                                                                                                                                    }
                                                                                                                                            },
                                                                                                                                            new MCommand { Enabled = true, Name = "Node_2_1_2", Groups = {
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_2_1_2_1" },
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_2_1_2_2" },
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_2_1_2_3" }
                                                                                                                                                                                                    }
                                                                                                                                            }
                                                                                                                          }
                                                                                },
                                                                                new MCommand { Enabled = true, Name = "Node_2_2", Groups = {
                                                                                                                                            new MCommand { Enabled = true, Name = "Node_2_2_1", Groups = {
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_2_2_1_1" }
                                                                                                                                                                                                    }
                                                                                                                                            },
                                                                                                                                            new MCommand { Enabled = true, Name = "Node_2_2_2", Groups = {
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_2_2_2_1" },
                                                                                                                                                                                                        new MCommand { Enabled = true, Name = "Node_2_2_2_2" }
                                                                                                                                                                                                    }
                                                                                                                                            }
                                                                                                                          }
                                                                                },
                                                                                new MCommand { Enabled = true, Name = "Node_2_3", Command = "Cmd_2_3", Description = "Desc_2_3" } ,
                                                                                new MCommand { Enabled = true, Name = "Node_2_4", Command = "Cmd_2_4", Description = "Desc_2_4" }
                                                                            }
                    }
                }
            };

            // Only the two top-level groups are expanded; deeper groups keep whatever IsExpanded
            // default MCommand gives them.
            foreach (MCommand groupDummyCommand in commands.Groups)
                groupDummyCommand.IsExpanded = true;

            return commands;
        }
    }
}
