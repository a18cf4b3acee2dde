using EldeTra.MVVM.MiniTerm;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
    /// <summary>
    /// The script's variables as the debug window lists them, refreshed each time a variable
    /// changes while the script's DEBUG_Variable switch is on.
    /// </summary>
    public class VMMiniTermVariableDebug
    {
        /// <summary>
        /// One listed variable.
        /// </summary>
        public class Variable
        {
            public string Key { get; set; }
            public string Group { get; set; }
            public string Value { get; set; }
            public string Description { get; set; }
        }

        public ObservableCollection<Variable> Variables { get; } = new ObservableCollection<Variable>();

        /// <summary>
        /// Replaces the listed variables by those of variableMap, in its order.
        /// </summary>
        public void UpdateVariables(Dictionary<string, InstructionSetVariable> variableMap)
        {
            Variables.Clear();
            foreach (KeyValuePair<string, InstructionSetVariable> item in variableMap)
            {
                Variables.Add(new Variable()
                {
                    Key = item.Key,
                    Group = item.Value.Params.GetValue(SetVariableE.Group),
                    Value = item.Value.Params.GetValue(SetVariableE.Value),
                    Description = item.Value.Params.GetValue(SetVariableE.Description),
                });
            }
        }
    }
}
