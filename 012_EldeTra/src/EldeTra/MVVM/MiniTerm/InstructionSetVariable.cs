/*
 * Defines the SetVariable script instruction, whose settings live in a keyed parameter collection
 * with one entry per SetVariableE value rather than in separate properties. IsCommand turns a
 * matching script line into an instance. The line constructor converts the parsed option map to
 * Enum keys and then calls ParseLine. Before use, ResolveVariables passes every parameter value
 * through the script context and also adapts PersistencyPath to the script directory. The nested
 * ParamInfoSetVariable supplies per-key help text, and ParamsSetVariable seeds the collection with
 * every key and a Const value of "False".
 */
using ScriptNRunLib.MiniTerm.NotepadPlus;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionSetVariable : InstructionBase
    {
        #region Command

        public static string NAME { get; } = "SetVariable";

        /// <summary>
        /// Prefix that IsCommand matches on; for NAME "SetVariable" this yields "!setvariable".
        /// </summary>
        public static string COMMAND
        {
            get { return "!" + NAME.ToLower(); }
        }

        /// <summary>
        /// Same prefix with a trailing "?", e.g. "!setvariable?". GetCommand reports this form,
        /// while IsCommand still matches on COMMAND.
        /// </summary>
        public static string COMMANDNEW
        {
            get { return "!" + NAME.ToLower() + "?"; }
        }

        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        protected override string GetName()
        {
            return NAME;
        }

        /// <summary>
        /// Returns a new ParamsSetVariable; the Params getter casts _params to that type, so any
        /// collection stored there must be one.
        /// </summary>
        protected override ParamsBase Create()
        {
            return new ParamsSetVariable();
        }

        /// <summary>
        /// Adds a single autocomplete overload whose parameter list comes from converting the
        /// current Params collection to an array.
        /// </summary>
        protected override void SetupHelp(ref List<NotepadPlusAutoCompleteKeyWordOverload> overloads)
        {
            var overload = new NotepadPlusAutoCompleteKeyWordOverload
            {
                descr = "2 Command to initialize a variable",
                Param = Params.Convert().ToArray()
            };
            overloads.Add(overload);
        }

        /// <summary>
        /// Walks every parameter entry and overwrites its value in place with the result from the
        /// script context.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            foreach (var item in Params)
            {
                // PersistencyPath gets variable replacement first and is only then adapted against
                // fx.ScriptDirectory, so a path assembled from variables is adapted in its final
                // form rather than with raw keys still in it.
                if (item.Key is SetVariableE key && key == SetVariableE.PersistencyPath)
                {
                    item.Value = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(item.Value), fx.ScriptDirectory);
                }
                else
                {
                    item.Value = fx.ReplaceVariableKeyByVariableValue(item.Value);
                }
            }
        }

        /// <summary>
        /// Builds an instance only when IsGeneric accepts the line for the COMMAND prefix;
        /// otherwise the out value stays null and the result is false. The cmd output is not used
        /// here.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionSetVariable instructionSetvariable,
            string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionSetvariable = null;
            string cmd;
            Dictionary<SetVariableE, string> optionMap;
            if (IsGeneric(fx, line, lineNr, COMMAND, out cmd, out optionMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instructionSetvariable = new InstructionSetVariable(line, lineNr, optionMap);
            }

            return instructionSetvariable != null;
        }

        #endregion Command

        #region Properties

        /// <summary>
        /// Typed view of _params. The setter is private and raises a change notification named
        /// Params after storing the value.
        /// </summary>
        public ParamsSetVariable Params
        {
            get { return (ParamsSetVariable)_params; }
            private set
            {
                _params = value;
                OnPropertyChanged(nameof(Params));
            }
        }

        /// <summary>
        /// Prefers Label and falls back to Name when Label is null or empty, e.g. Label "" and Name
        /// "Speed" give "Speed".
        /// </summary>
        public string LabelOrName
        {
            get
            {
                if (!string.IsNullOrEmpty(Params.GetValue(SetVariableE.Label)))
                {
                    return Params.GetValue(SetVariableE.Label);
                }
                else
                {
                    return Params.GetValue(SetVariableE.Name);
                }
            }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Parameterless form with an empty line and line number -1.
        /// </summary>
        public InstructionSetVariable() : base(NAME, "", -1)
        {
        }

        /// <summary>
        /// Keys are cast to Enum to match cb's key type before ParseLine runs without a script
        /// context.
        /// </summary>
        public InstructionSetVariable(string line, int lineNr, Dictionary<SetVariableE, string> optionsMap) : base(NAME, line, lineNr)
        {
            this.cb = optionsMap.ToDictionary(o => (Enum)o.Key, o => o.Value);
            ParseLine(null);
        }

        /// <summary>
        /// The base receives origin's name, line and line number; each parameter key and value of
        /// origin is then copied through SetValue.
        /// </summary>
        public InstructionSetVariable(InstructionSetVariable origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            foreach (var item in origin.Params)
            {
                Params.SetValue(item.Key, item.Value);
            }
        }
        /// <summary>
        /// Takes a new option map the same way as the line constructor: keys become Enum, then
        /// ParseLine runs without a context.
        /// </summary>
        public void Initialize(Dictionary<SetVariableE, string> optionsMap)
        {
            Create();
            this.cb = optionsMap.ToDictionary(o => (Enum)o.Key, o => o.Value);
            ParseLine(null);
        }
        #endregion Constructors

        #region Inner classes

        /// <summary>
        /// Parameter info bound to one SetVariableE key; Create makes a new info for another key.
        /// </summary>
        public class ParamInfoSetVariable : ParamInfoBaseT<SetVariableE>
        {
            public ParamInfoSetVariable(SetVariableE key)
            {
                Key = key;
            }

            protected override ParamInfoBase Create(SetVariableE key)
            {
                return new ParamInfoSetVariable(key);
            }

            /// <summary>
            /// Returns "&lt;key&gt;: " followed by the key's text, e.g. Name gives "Name: Variable
            /// name". A key not listed resets the result to an empty string, dropping even the
            /// prefix.
            /// </summary>
            protected override string GetDescription(SetVariableE key)
            {
                var ret = string.Format("{0}: ", key);
                switch (key)
                {
                    case SetVariableE.Name:
                        ret += "Variable name";
                        break;
                    case SetVariableE.Value:
                        ret += "Variable value. Examples: Hello World / [AnotherVariable] / 123 / 123.456";
                        break;
                    case SetVariableE.Label:
                        ret += "AAA The meaning of the variable. Value is shown as tooltip.";
                        break;
                    case SetVariableE.Group:
                        ret += "Group assignment. Variable of the same group are shown in the same dialog (see command UserInput).";
                        break;
                    case SetVariableE.SubGroup:
                        ret += "???";
                        break;
                    case SetVariableE.Default:
                        ret += "Default value shonw in the combobox (UserInput)";
                        break;
                    case SetVariableE.Description:
                        ret += "BBB The meaning of the variable. Value is shown as tooltip (UserInput).";
                        break;
                    case SetVariableE.Extension:
                        ret += "Extension used in the dialog UserInput. Examples: CHF, KM, L";
                        break;
                    case SetVariableE.Readonly:
                        ret += "???";
                        break;
                    case SetVariableE.Control:
                        ret += "Dialog control (UserInput). Values: CheckBox | ComboBox | TextBox (default)";
                        break;
                    case SetVariableE.ValueOptions:
                        ret += "Values shown in the combobox";
                        break;
                    case SetVariableE.PersistencyPath:
                        ret += "Variable is saved into this file (and reload on the next script start)";
                        break;
                    case SetVariableE.Preset:
                        ret += "Use a preset if the same parameters are used in multiple SetVariable commands";
                        break;
                    case SetVariableE.Const:
                        ret += "Use the variable value as const value (no update at anytime)";
                        break;
                    default:
                        ret = "";
                        break;
                }
                return ret;
            }
        }
        public class ParamsSetVariable : ParamsBase
        {
            public override ParamInfoBase Create(Enum key)
            {
                return new ParamInfoSetVariable((SetVariableE)key);
            }

            /// <summary>
            /// Adds one entry per SetVariableE value in the enum's declaration order, then sets
            /// Const to "False". That step comes after the loop, so the Const entry has already
            /// been added when its value is set.
            /// </summary>
            public override void Setup()
            {
                foreach(var val in Enum.GetValues(typeof(SetVariableE)))
                {
                    Add(Create((Enum)val));
                }

                SetValue(SetVariableE.Const, "False");
            }

            public ParamsSetVariable()
            {
            }
        }
        #endregion Inner classes
    }
}
