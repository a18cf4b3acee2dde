/*
 * Gives access to the script's map of named variables, keyed by variable name.
 */
using System;
using System.Collections.Generic;
using EldeTra.MVVM.Instruments._Shared.MiniTerm;

namespace EldeTra.MVVM.MiniTerm
{
  public partial interface IScriptFx
  {
    Dictionary<string, InstructionSetVariable> ExtendedVariableMap { get; }
  }
}
