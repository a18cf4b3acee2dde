/*
 * Recognises an include line and keeps the named file path in a parameter collection rather than
 * plain properties. IsCommand matches "#include" in any letter case and trims the rest of the line
 * into an IncludeE-keyed map. The constructor converts that map to Enum keys in cb and then calls
 * ParseLine. Params exposes the collection as ParamsInclude, whose Setup adds one ParamInfoInclude
 * per IncludeE value. ResolveVariables rewrites each parameter value, and SetupHelp builds the
 * single autocomplete overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using ScriptNRunLib.MiniTerm.NotepadPlus;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionInclude : InstructionBase
    {
        public static string NAME { get; } = "Include";

        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        protected override string GetName()
        {
            return NAME;
        }

        protected override void ResolveVariables(IScriptFx fx)
        {
            foreach (ParamInfoBase item in this.Params)
            {
                Enum key = item.Key;

                // Values keyed by SetVariableE.PersistencyPath get variable replacement and then
                // path adaptation against fx.ScriptDirectory. Every other value gets variable
                // replacement only.
                if (key is SetVariableE && (SetVariableE)key == SetVariableE.PersistencyPath)
                {
                    string s = fx.ReplaceVariableKeyByVariableValue(item.Value);
                    item.Value = fx.AdaptFilePath(s, fx.ScriptDirectory);
                }
                else
                {
                    item.Value = fx.ReplaceVariableKeyByVariableValue(item.Value);
                }
            }
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            // Writes the command, a space and the FilePath value, e.g. "#include common.txt",
            // followed by a newline.
            return COMMANDNEW + " " + this.Params.GetValue(IncludeE.FilePath) + Environment.NewLine;
        }

        protected override void SetupHelp(ref List<NotepadPlusAutoCompleteKeyWordOverload> overloads)
        {
            // The list is cleared first, so repeated calls leave exactly one overload.
            overloads.Clear();

            // The description reads the name in upper case, then "#include Value", then the
            // parameter descriptions separated by newlines. Param holds the converted parameter
            // list.
            NotepadPlusAutoCompleteKeyWordOverload overload = new NotepadPlusAutoCompleteKeyWordOverload()
            {
                descr = GetName().ToUpper() + Environment.NewLine + GetCommand() + " Value" + Environment.NewLine + this._params.GetDescription(Environment.NewLine),
                Param = this.Params.Convert().ToArray()
            };

            overloads.Add(overload);
        }


        protected override ParamsBase Create()
        {
            return new ParamsInclude();
        }

        public static string COMMAND
        {
            get
            {
                return "#" + NAME.ToLower();
            }
        }

        public static string COMMANDNEW
        {
            get
            {
                // This is the same text as COMMAND, "#include"; there is no "?" form.
                return "#" + NAME.ToLower();
            }
        }

        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionInclude instructionInclude)
        {
            instructionInclude = null;

            // The character classes make the keyword match in any case, e.g. "#INCLUDE" or
            // "#Include". Whitespace after it is optional, and the rest of the line is the path.
            Regex r = new Regex(@"^#[Ii][Nn][Cc][Ll][Uu][Dd][Ee]\s*(?<Include>.*)");

            Match m = r.Match(line);

            if (m.Success)
            {
                Dictionary<IncludeE, string> optionsMap = new Dictionary<IncludeE, string>();
                // Trim removes leading and trailing spaces, so "#include  lib.txt  " stores
                // "lib.txt".
                optionsMap.Add(IncludeE.FilePath, m.Groups[1].Value.Trim());

                instructionInclude = new InstructionInclude(line, lineNr, optionsMap);
            }

            return instructionInclude != null;
        }


        #region Public properties

        public ParamsInclude Params
        {
            get
            {
                return (ParamsInclude)_params;
            }
            private set
            {
                _params = value;
                OnPropertyChanged("Params");
            }
        }

        #endregion Public properties

        public InstructionInclude() : base(NAME, "", -1)
        {
        }

        public InstructionInclude(string line, int lineNr, Dictionary<IncludeE, string> optionsMap)
            : base(NAME, line, lineNr)
        {
            cb = optionsMap.ToDictionary(o => (Enum)o.Key, o => o.Value);
            ParseLine(null);

        }

        public InstructionInclude(InstructionInclude origin)
            : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            foreach (ParamInfoBase item in origin.Params)
            {
                // Each origin parameter value is set on this instance's Params under the same key.
                this.Params.SetValue(item.Key, item.Value);
            }
        }

        public class ParamInfoInclude : ParamInfoBaseT<IncludeE>
        {
            public ParamInfoInclude(IncludeE key)
            {
                Key = key;
            }

            protected override ParamInfoBase Create(IncludeE key)
            {
                return new ParamInfoInclude(key);
            }

            protected override string GetDescription(IncludeE key)
            {
                string s;

                switch (key)
                {
                    // Every key falls to the default branch, so every description is an empty
                    // string.
                    default:
                        s = "";
                        break;
                }

                return s;
            }

        }

        public class ParamsInclude : ParamsBase
        {
            public override ParamInfoBase Create(Enum key)
            {
                return new ParamInfoInclude((IncludeE)key);
            }

            public override void Setup()
            {
                // Adds one parameter entry per IncludeE value, in the order Enum.GetValues returns
                // them, which is by underlying value.
                foreach (IncludeE key in Enum.GetValues(typeof(IncludeE)))
                {
                    this.Add(Create(key));
                }
            }
        }
    }
}
