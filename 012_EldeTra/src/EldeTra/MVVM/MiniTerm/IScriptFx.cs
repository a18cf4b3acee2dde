using System;
using System.Collections.Generic;
using EldeTra.MVVM.Instruments._Shared.MiniTerm;

namespace EldeTra.MVVM.MiniTerm
{
  /// <summary>
  /// Lets parsed instructions reach the running script's variable map, trace switches and debug
  /// output without depending on the whole interpreter.
  /// </summary>
  public interface IScriptFx
  {
    bool IsTraceEnabled(TraceE mode = TraceE.Common);
    Dictionary<string, InstructionSetVariable> ExtendedVariableMap { get; }

    string ReplaceVariableKeyByVariableValue(string variableKey, bool emptyStringAsNull, bool _NULL_StringAsEmpty, bool getDebugString = false);
    void ReportDebug(bool trace, string text, IProgress<VMMiniTerm.ReportInfoBase> progress);
  }
}
