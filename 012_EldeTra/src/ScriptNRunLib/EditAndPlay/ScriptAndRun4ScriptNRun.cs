/*
 * Declares the set-point contract. IScripting keeps a string-keyed dictionary of ISetPt objects,
 * can register a whole dictionary at once, and sets or reads values by key, with overloads that
 * add an error text or choose which ValueTypeE value is read. ISetPt is one point that can be set
 * and read.
 */
using System.Collections.Generic;
using ScriptNRunLib.EditAndPlay;
using ScriptNRunLib.EditAndPlay.Configuration;
using DRASATIX.WPF.Tools.Communication;
using ScriptNRunLib.EditAndPlay.Action;

namespace ScriptNRunLib.EditAndPlay
{
    public interface IScripting
    {
        Dictionary<string, ISetPt> SetPoints { get; set; }
        void RegisterSetPoints(Dictionary<string, ISetPt> setPoints);
        bool SetPt(string key, double value);
        bool SetPt(string key, double value, ref string error);
        double GetPt(string key);
        double GetPt(string key, ValueTypeE valueType);
        double GetChannelValue(string key);
        double GetChannelValue(string key, ValueTypeE valueType);
    }
    public enum ValueTypeE
    {
        Actual,
        Average,
        StdDeviation,
        NumOfUsedSamplesForAvgAndStddev,
    }

    public interface ISetPt
    {
        string Key { get; }
        bool Set(double value);
        bool Set(double value, ref string error);
        double Get();
    }
}
