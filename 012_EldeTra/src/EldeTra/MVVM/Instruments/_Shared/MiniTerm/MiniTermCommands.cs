/*
 * Stores the terminal's command tree as XML: top-level GroupInfo entries, each with nested
 * subgroups and CommandInfo items, written under Groups/Group and Commands/Command elements. The
 * file lives at a fixed path below the application's settings folder, which GetDefaultPath creates
 * on demand. The public constructor can create that file when it is missing, and Serialize writes
 * an instance back. Deserialize reads the file, first writing an empty instance if it does not
 * exist. FilePath records where an instance was last written or read and is kept out of the XML.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
	[Serializable]
	[XmlRoot("MiniTermCommands")]
	public class MiniTermCommands
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		[XmlIgnore]
		public string FilePath
		{
			get { return _filePath; }
			set { _filePath = value; }
		}
		private string _filePath = string.Empty;
		[XmlArray("Groups"), XmlArrayItem("Group")]
		public List<GroupInfo> GroupInfos { get; set; } = new List<GroupInfo>();
		#region ctor
		/// <summary>
		/// Used by XmlSerializer and internally for empty instances; it creates no file.
		/// </summary>
		private MiniTermCommands()
		{
		}

		public MiniTermCommands(bool createCommandsFileIfNotExistent = true, bool withDummyData = false)
		{
			if (createCommandsFileIfNotExistent)
				CreateDefaultFile(withDummyData);
		}
		#endregion

		/// <summary>
		/// As a side effect, creates the settings\MiniTerm folder if it is missing.
		/// </summary>
		private static string GetDefaultPath()
		{
			string folder = global::DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + @"\settings\MiniTerm";
			string fileName = "MiniTermCommands.xml";
			if (!Directory.Exists(folder))
				Directory.CreateDirectory(folder);
			return Path.Combine(folder, fileName);
		}

		/// <summary>
		/// Sets FilePath to the default path even when the file already exists, and never
		/// overwrites an existing file.
		/// </summary>
		public void CreateDefaultFile(bool withDummyData = false)
		{
			_filePath = GetDefaultPath();
			if (!File.Exists(_filePath))
			{
				MiniTermCommands defaultCommands = new MiniTermCommands(false, false);
				if (withDummyData) defaultCommands = new MiniTermCommands(true, false);
				Serialize(defaultCommands, _filePath);
			}
		}

		/// <summary>
		/// FilePath is set only after the write has succeeded.
		/// </summary>
		public static void Serialize(MiniTermCommands commands, string filePath)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(MiniTermCommands));
			TextWriter writer = new StreamWriter(filePath);
			serializer.Serialize(writer, commands);
			writer.Close();
			commands.FilePath = filePath;
		}

		/// <summary>
		/// Always writes to the default path, replacing whatever FilePath held before.
		/// </summary>
		public void Serialize()
		{
			_filePath = GetDefaultPath();
			if (_filePath != null)
			{
				XmlSerializer serializer = new XmlSerializer(typeof(MiniTermCommands));
				TextWriter writer = new StreamWriter(_filePath);
				serializer.Serialize(writer, this);
				writer.Close();
			}
		}

		public static MiniTermCommands Deserialize()
		{
			return Deserialize(GetDefaultPath());
		}

		/// <summary>
		/// Any failure, including a missing folder or malformed XML, yields a new empty instance
		/// whose FilePath stays an empty string.
		/// </summary>
		public static MiniTermCommands Deserialize(string filePath)
		{
			MiniTermCommands commands = null;
			try
			{
				if (!File.Exists(filePath))
					Serialize(new MiniTermCommands(), filePath);
				FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
				XmlSerializer serializer = new XmlSerializer(typeof(MiniTermCommands));
				commands = (MiniTermCommands)serializer.Deserialize(stream);
				commands.FilePath = filePath;
				stream.Close();
			}
			catch (Exception)
			{
				commands = new MiniTermCommands();
			}
			return commands;
		}

		#region Subclasses
		[Serializable]
		[XmlRoot("Command")]
		public class CommandInfo
		{
			/// <summary>
			/// Commands default to enabled, unlike GroupInfo.Enabled, which starts false.
			/// </summary>
			public bool Enabled { get; set; } = true;
			public string Command { get; set; }
			public string Description { get; set; }
			public CommandInfo()
			{ }
		}

		[Serializable]
		[XmlRoot("Group")]
		public class GroupInfo
		{
			public bool Enabled { get; set; }
			public string Name { get; set; }
			/// <summary>
			/// Uses the same element names as the root list, so nested groups serialize exactly
			/// like top-level ones.
			/// </summary>
			[XmlArray("Groups"), XmlArrayItem("Group")]
			public List<GroupInfo> SubGroups { get; set; }
			[XmlArray("Commands"), XmlArrayItem("Command")]
			public List<CommandInfo> Commands { get; set; }
			/// <summary>
			/// Leaves SubGroups and Commands null; XmlSerializer needs this constructor.
			/// </summary>
			public GroupInfo() { }
			public GroupInfo(bool useDummyData)
			{
				Initialize(useDummyData);
			}

			private void Initialize(bool useDummyData = false)
			{
				if (useDummyData)
				{
					// The same instance goes into both the subgroup's and this group's list, so it
					// is written twice in the XML and read back as two separate objects.
					CommandInfo command1 = new CommandInfo()
					{
						Command = "cmd_cmn?",
						Description = "Description_cmn"
					};
					Enabled = true;
					Name = $"Group_1";
					SubGroups = new List<GroupInfo>()
					{
						new GroupInfo()
						{
							Enabled= true,
							Name = $"Group_1_1",
							Commands = new List<CommandInfo>()
							{
								command1,
								new CommandInfo()
								{
									Command = $"cmd_1_1?",
									Description = $"Description_1_1"
								}
							}
						}
					};
					Commands = new List<CommandInfo>()
					{
						command1,
						new CommandInfo()
						{
							Command = $"cmd_1?",
							Description = $"Description_1"
						}
					};
				}
			}
		}
		#endregion
	}
}
