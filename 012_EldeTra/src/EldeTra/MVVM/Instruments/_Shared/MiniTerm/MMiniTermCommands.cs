/*
 * Holds terminal commands grouped per instrument as observable, change-notifying objects so a WPF
 * view can bind to them. Each Command stores a base code plus optional read and write suffixes.
 * Its constructor picks defaults by CommandTypeE, and the class derives example strings and a
 * display text from them. The parameterless constructor seeds one instrument with sample commands
 * and immediately writes the whole object graph as XML through Serialize. Instrument pairs a key
 * with its Command collection, and the outer class exposes those instruments through
 * CommandsPerInstrument.
 */
using System.Xml.Serialization;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Runtime.CompilerServices;

	public class MMiniTermCommands : INotifyPropertyChanged
	{
		private ObservableCollection<Instrument> _commandsPerInstrument;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public ObservableCollection<Instrument> CommandsPerInstrument
		{
			get { return _commandsPerInstrument; }
			set
			{
				// Compares references, so assigning the same collection raises nothing; item
				// changes inside it are reported by the collection itself.
				if (value == _commandsPerInstrument) return;
				_commandsPerInstrument = value;
				OnPropertyChanged("CommandsPerInstrument");
			}
		}

		/// <summary>
		/// Seeds one instrument with five sample commands and writes them to a fixed file, so
		/// constructing an instance tries to write to disk and ignores a failure to do so.
		/// </summary>
		public MMiniTermCommands()
		{
			_commandsPerInstrument = new ObservableCollection<Instrument>();
			_commandsPerInstrument.Add(new Instrument() { Key = "DRASATIX473", Commands = new ObservableCollection<Command>() });
			// Looks up the instrument just added under the same key, so instrument is never null
			// here.
			var instrument = _commandsPerInstrument.FirstOrDefault(i => i.Key == "DRASATIX473");
			instrument.Commands.Add(new Command(Command.CommandTypeE.DRASATIXReadWriteParameter, "sn", "Serial number"));
			instrument.Commands.Add(new Command(Command.CommandTypeE.DRASATIXReadWriteParameter, "id", "Model identification"));
			instrument.Commands.Add(new Command(Command.CommandTypeE.DRASATIXReadWriteParameter, "ver", "Version"));
			instrument.Commands.Add(new Command(Command.CommandTypeE.DRASATIXReadParameter, "readonly", "A readonly parameter"));
			instrument.Commands.Add(new Command(Command.CommandTypeE.DRASATIXCommand, "command", "A command"));
			// DirectoryNotFoundException derives from IOException, so a missing folder is ignored
			// as well; serializer errors such as InvalidOperationException still propagate.
			try
			{
				Serialize(this, @"c:\temp\test.xml");
			}
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
		}

		/// <summary>
		/// Writes the public read-write properties of the instance as XML, creating or overwriting
		/// the file at filePath.
		/// </summary>
		public static void Serialize(MMiniTermCommands miniTermCommands, string filePath)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(MMiniTermCommands));
			TextWriter writer = new StreamWriter(filePath);
			serializer.Serialize(writer, miniTermCommands);
			writer.Close();
		}

		#region Subclasses

		public class Command : INotifyPropertyChanged
		{
			/// <summary>
			/// This default only survives when the private parameterless constructor creates the
			/// object; the public constructor always sets the type.
			/// </summary>
			private CommandTypeE _commandType = CommandTypeE.DRASATIXReadWriteParameter;
			private string _code;
			private string _description;
			private string _getCode;
			private string _setCode;

			public event PropertyChangedEventHandler PropertyChanged;

			protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}

			public CommandTypeE CommandType
			{
				get { return _commandType; }
				set
				{
					if (value == _commandType) return;
					_commandType = value;
					OnPropertyChanged("CommandType");
				}
			}

			public string Code
			{
				get { return _code; }
				set
				{
					if (value == _code) return;
					_code = value;
					OnPropertyChanged("Code");
				}
			}

			public string Description
			{
				get { return _description; }
				set
				{
					if (value == _description) return;
					_description = value;
					OnPropertyChanged("Description");
				}
			}

			public string GetCode
			{
				get { return _getCode; }
				set
				{
					if (value == _getCode) return;
					_getCode = value;
					OnPropertyChanged("GetCode");
				}
			}

			/// <summary>
			/// Computed on each read as Code followed by GetCode, e.g. "sn" and "?" give "sn?"; a
			/// null part adds nothing.
			/// </summary>
			public string GetExample
			{
				get { return _code + _getCode; }
			}

			public string SetCode
			{
				get { return _setCode; }
				set
				{
					if (value == _setCode) return;
					_setCode = value;
					OnPropertyChanged("SetCode");
				}
			}

			public string SetExample
			{
				get { return _code + _setCode; }
			}

			/// <summary>
			/// Uses the description, or "Command {code}" when it is empty, then adds a Get line and
			/// a Set line only for non-empty suffixes. For ("sn", "Serial number") as a read-write
			/// parameter this gives "Serial number", "Get: sn?" and "Set: sn=[value]" on three
			/// lines.
			/// </summary>
			public override string ToString()
			{
				return (string.IsNullOrEmpty(_description) ? $"Command {_code}" : _description) +
					   (string.IsNullOrEmpty(_getCode) ? "" : Environment.NewLine + $"Get: {_code}{_getCode}") +
					   (string.IsNullOrEmpty(_setCode) ? "" : Environment.NewLine + $"Set: {_code}{_setCode}");
			}

			private Command() { }

			/// <summary>
			/// value becomes Code. readCode and writeCode are used only by the two parameter types;
			/// the command type, Other and any other value set just the description, defaulting to
			/// "Command {value}".
			/// </summary>
			public Command(CommandTypeE type, string value, string description = null, string readCode = null, string writeCode = null)
			{
				_commandType = type;
				_code = value;

				switch (_commandType)
				{
					case CommandTypeE.DRASATIXCommand:
						this._description = string.IsNullOrEmpty(description) ? $"Command {value}" : description;
						break;

					case CommandTypeE.DRASATIXReadWriteParameter:
						this._description = string.IsNullOrEmpty(description) ? $"Parameter {value}" : description;
						// Read-write parameters default to "?" for reading and "=[value]" for
						// writing.
						this._getCode = string.IsNullOrEmpty(readCode) ? "?" : readCode;
						this._setCode = string.IsNullOrEmpty(writeCode) ? "=[value]" : writeCode;
						break;

					case CommandTypeE.DRASATIXReadParameter:
						this._description = string.IsNullOrEmpty(description) ? $"Parameter {value}" : description;
						// Read-only parameters default their read suffix to "=[value]" and never
						// get a write suffix.
						this._getCode = string.IsNullOrEmpty(readCode) ? "=[value]" : readCode;
						break;

					case CommandTypeE.Other:
						this._description = string.IsNullOrEmpty(description) ? $"Command {value}" : description;
						break;

					default:
						this._description = string.IsNullOrEmpty(description) ? $"Command {value}" : description;
						break;
				}
			}

			/// <summary>
			/// Each dictionary key becomes a code and its value the description; the same read and
			/// write suffixes apply to all. The full list is built before returning.
			/// </summary>
			public static IEnumerable<Command> CreateCommands(CommandTypeE type, Dictionary<string, string> codeAndDescriptions, string readCode = null, string writeCode = null)
			{
				List<Command> commands = new List<Command>();
				foreach(KeyValuePair<string, string> codeAndDescription in codeAndDescriptions)
				{
					commands.Add(new Command(type, codeAndDescription.Key, codeAndDescription.Value, readCode, writeCode));
				}
				return commands;
			}

			/// <summary>
			/// Passes no description, so each command gets its type's default text, e.g. "Parameter
			/// ver".
			/// </summary>
			public static IEnumerable<Command> CreateCommands(CommandTypeE type, List<string> codes, string readCode = null, string writeCode = null)
			{
				List<Command> commands = new List<Command>();
				foreach (string code in codes)
				{
					commands.Add(new Command(type, code, null, readCode, writeCode));
				}
				return commands;
			}

			public enum CommandTypeE
			{
				DRASATIXCommand,
				DRASATIXReadWriteParameter,
				DRASATIXReadParameter,
				Other
			}
		}

		/// <summary>
		/// One instrument's key together with its commands; like the other classes it raises
		/// PropertyChanged only when a setter receives a different value.
		/// </summary>
		public class Instrument : INotifyPropertyChanged
		{
			private string _key;
			private ObservableCollection<Command> _commands;

			public event PropertyChangedEventHandler PropertyChanged;

			protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}

			public string Key
			{
				get { return _key; }
				set
				{
					if (value == _key) return;
					_key = value;
					OnPropertyChanged("Key");
				}
			}

			public ObservableCollection<Command> Commands
			{
				get { return _commands; }
				set
				{
					if (value == _commands) return;
					_commands = value;
					OnPropertyChanged("Commands");
				}
			}
		}

		#endregion
	}
}
