/*
 * Declares members for replacing a variable key by its value, checking trace and debug modes,
 * reporting debug text through a progress reporter, and adapting a file path against the script
 * directory. The interface is partial, so an implementer must also satisfy its other parts.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls.Primitives;
using static ScriptNRunLib.Gecko4ScriptNRun;
using EldeTra.MVVM.MiniTerm;
using MathNet.Numerics.LinearAlgebra;
using DRASATIX.WPF.Tools.Communication;
using NLog;
using ScriptNRunLib.EditAndPlay;
using EldeTra.MVVM;


namespace EldeTra.MVVM.MiniTerm
{
    public partial interface IScriptFx
    {
        IProgress<VMMiniTerm.ReportInfoBase> Progress { get; set; }


        string ReplaceVariableKeyByVariableValue(string variableKey, bool getDebugString = false);
        string ReplaceVariableKeyByVariableValue(string variableKey, bool emptyStringAsNull, bool _NULL_StringAsEmpty, bool getDebugString = false);
        void ReportDebug(bool isTraceEnabled, string text, IProgress<VMMiniTerm.ReportInfoBase> progress);
        /// <summary>
        /// The default, TraceE.Common, is that enum's first member, value 0.
        /// </summary>
        bool IsTraceEnabled(TraceE mode = TraceE.Common);
        bool IsDebugEnabled(DebugE mode = DebugE.Common);
        string ScriptDirectory { get; }
        string AdaptFilePath(string pathToCheck, string scriptDirectory);



    }
}
