/*
 * Declares enums that name script command options. Apart from TraceE, each enum lists the
 * parameter fields a command line can carry, such as addresses, ports, timeouts, result variables
 * and the actions to take on true, false or exception. TraceE instead lists the modes that
 * IScriptFx.IsTraceEnabled checks. No member sets an explicit value, so each enum numbers its
 * members from 0 in declared order.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using ScriptNRunLib.EditAndPlay;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Contexts;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace EldeTra.MVVM.MiniTerm
{
    /// <summary>
    /// Common is 0 and is the default mode for IsTraceEnabled; VariableRaw and VariableSolved are 1
    /// and 2.
    /// </summary>
    public enum TraceE
    {
        Common,
        VariableRaw,
        VariableSolved
    }

    /// <summary>
    /// Parameter fields of the commands that take none, e.g. the log folder commands: any option
    /// on their line is unknown.
    /// </summary>
    public enum DummyE
    {
    }

    public enum IncludeE
    {
        FilePath
    }
    public enum RunExecutableE
    {
        ExecutablePath,
        Arguments,
        WorkingDirectory,
        Hidden
    }
    public enum OpenUrlE
    {
        Url
    }
    public enum PdfWriteE
    {
        File
    }
    public enum StopWatchE
    {
        Variable
    }
    public enum SendE
    {
        Alias,
        Data
    }
    public enum TCPE
    {
        Alias,
        IP,
        Port,
        Variable,
        ActionTrue,
        ActionFalse
    }

    public enum IfThenElseE
    {
        Expression,
        RegexPattern,
        RegexValue,
        ContainsGroup,
        ContainsMember,
        ActionTrue,
        ActionFalse,
        ActionException
    }

    public enum SwitchE
    {
        Value,
        Cases
    }

    public enum RegexFindE
    {
        Pattern, MatchNumber, GroupNumber, Text, Variable, Matches
    }
    
    public enum RegexReplaceE
    {
        Pattern, Replacement, Text, Variable, Matches
    }

    public enum RESTE
    {
        ApiServerUrl,
        CommandType,
        Command,
        BodyType,
        Body,
        ShowErrors,
        Variable,
        ActionFalse
    }

    /// <summary>
    /// The four time units come first, MSecs to Hours as values 0 to 3, followed by
    /// TimeElapsedInSec and the two action fields as values 4 to 6.
    /// </summary>
    public enum WaitE
    {
        MSecs,
        Secs,
        Mins,
        Hours,
        TimeElapsedInSec,
        ActionSkipped,
        ActionFinished,
    }


    public enum RS232E
    {
        Alias,
        ComPort,
        BaudRate,
        DataBits,
        StopBits,
        ReadTimeout,
        WriteTimeout,
        Variable,
        ActionTrue,
        ActionFalse,
    }


    public enum WriteAndReadE
    {
        Alias,
        Data,
        TxTermination,
        RxTermination,
        RxNumOfChars,
        RxTimeoutInMs,
        Variable,
    }

    /// <summary>
    /// The enum has 14 members, Name = 0 to Const = 13. Inserting a member shifts every later
    /// value, which matters wherever these values are stored or compared as numbers.
    /// </summary>
    public enum SetVariableE
    {
        Name,
        Value,
        Label,
        Group,
        SubGroup,
        Default,
        Description,
        Extension,
        Readonly,
        Control,
        ValueOptions,
        PersistencyPath,
        Preset,
        Const
    }
}
