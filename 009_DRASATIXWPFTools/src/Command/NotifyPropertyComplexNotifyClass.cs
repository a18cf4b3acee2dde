using System;
using System.Runtime.CompilerServices;

namespace DRASATIX.WPF.Tools.Command
{
    /// <summary>
    /// Mirrors IObservableProperty member for member; the two are not related by inheritance.
    /// </summary>
    public interface INotifyProperty
    {
        string GetSerializeableString(bool withType = false);
        string GetName();
        object Value { get; set; }
        Type GetContentType();
    }

    public interface IComplexNotifyProperty
    {
        string ToSerializeableString();
        void FromSerializeableString(string data);
    }
}
